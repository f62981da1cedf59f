using System.Windows;

namespace Talderia.Dorsavan.Main.Includes
{
    /// <summary>
    /// The advanced setting (DataContext: SettingViewModel).
    /// </summary>
    public partial class SettingWindow : Window
    {
        public SettingWindow()
        {
            InitializeComponent();
        }
    }
}

using System.Windows;

namespace Talderia.Dorsavan.Main.Includes
{
    /// <summary>
    /// The working types of the web categories (DataContext: DefaultCategoriesSettingViewModel).
    /// </summary>
    public partial class DefaultCategoriesSettingWindow : Window
    {
        public DefaultCategoriesSettingWindow()
        {
            InitializeComponent();
        }
    }
}

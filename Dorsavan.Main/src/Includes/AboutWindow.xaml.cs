using System.Windows;

namespace Talderia.Dorsavan.Main.Includes
{
    /// <summary>
    /// About the program (DataContext: AboutViewModel).
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
        }
    }
}

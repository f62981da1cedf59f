using System.Windows;

namespace Talderia.Dorsavan.Main.Includes
{
    /// <summary>
    /// The report of what the main window shows (DataContext: ReportsViewModel).
    /// </summary>
    public partial class ReportsWindow : Window
    {
        public ReportsWindow()
        {
            InitializeComponent();
        }
    }
}

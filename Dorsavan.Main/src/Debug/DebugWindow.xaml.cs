using System.Windows;

namespace Talderia.Dorsavan.Main.Debug
{
    /// <summary>
    /// Debug: SQL commands on WaDb and their rows.
    /// </summary>
    public partial class DebugWindow : Window
    {
        public DebugWindow()
        {
            InitializeComponent();
            DataContext = new DebugViewModel(MainWindow.DataProvider);
        }
    }
}

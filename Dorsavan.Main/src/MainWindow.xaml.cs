using System.Windows;
using Talderia.Dorsavan.DataLayer;
using Talderia.Dorsavan.Main.Licence;

namespace Talderia.Dorsavan.Main
{
    /// <summary>
    /// The viewer's window: menu, toolbar, side panel, and either the home screen (a chart per
    /// user) or the detail (chart, totals and the web-domain, application and pause lists).
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The WaDb database, set by App before the window is made.
        /// </summary>
        public static IDataProvider DataProvider { get; set; }

        /// <summary>
        /// The licence and its reminders, set by App before the window is made.
        /// </summary>
        public static LicenceManager LicenceManager { get; set; }

        public MainWindow(MainViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            SizeChanged += (sender, e) => viewModel.MainWindowWidth = ActualWidth;
        }
    }
}

using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using Talderia.Dorsavan.Configuration;
using Talderia.Dorsavan.DataLayer;
using Talderia.Dorsavan.Interfaces;
using Talderia.Dorsavan.Main.Statistics;

namespace Talderia.Dorsavan.Main
{
    /// <summary>
    /// The viewer's start: the settings and culture, the WaDb database (local.data2Db.
    /// waDbConnectionString) as MainWindow.DataProvider, the GUI run statistics, then the main
    /// window. On exit the run time, the view settings and the time of this run are saved.
    /// </summary>
    public partial class App : Application
    {
        public static DorsavanConfiguration DorsavanConfiguration { get; private set; }
        public static CultureInfo CurrentCulture { get; private set; }

        private StatisticManager _statisticManager;
        private DateTimeProvider _dateTimeProvider;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            DorsavanConfiguration = new DorsavanConfiguration();
            CurrentCulture = new CultureInfo(DorsavanConfiguration.LoadCulture());
            Thread.CurrentThread.CurrentCulture = CurrentCulture;
            Thread.CurrentThread.CurrentUICulture = CurrentCulture;

            string connectionString = DorsavanConfiguration.LoadWaDbConnectionString();
            if (string.IsNullOrEmpty(connectionString))
            {
                MessageBox.Show(string.Format(Talderia.Dorsavan.Resources.Resources.App_MessageBox_MissingConnectionString_Message, Talderia.Dorsavan.Resources.Resources.Menu_Setting_Wizard),
                    Talderia.Dorsavan.Resources.Resources.App_MessageBox_MissingConnectionString_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown();
                return;
            }
            _dateTimeProvider = new DateTimeProvider();
            Talderia.Dorsavan.Main.MainWindow.DataProvider = new SQLiteDataProvider(connectionString, _dateTimeProvider);

            _statisticManager = new StatisticManager();
            _statisticManager.StartGui();

            ShowMainWindow();
        }

        /// <summary>
        /// The start goes on once the too-many-computers dialog has removed enough computers.
        /// </summary>
        public void DeleteComputersCompleted()
        {
            ShowMainWindow();
        }

        private void ShowMainWindow()
        {
            MainWindow window = new MainWindow(new MainViewModel(DorsavanConfiguration.Load(), _dateTimeProvider));
            MainWindow = window;
            window.Show();
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            if (_statisticManager == null)
            {
                return;
            }
            _statisticManager.StopGui();
            if (MainViewModel.Instance != null)
            {
                DorsavanConfiguration.Save(MainViewModel.Instance.GetConfigModel());
            }
            DorsavanConfiguration.SaveLastGuiRun();
        }
    }
}

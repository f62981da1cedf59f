using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows;
using Talderia.Dorsavan.Configuration;
using Talderia.Dorsavan.Data;
using Talderia.Dorsavan.DataLayer;
using Talderia.Dorsavan.Interfaces;
using Talderia.Dorsavan.Main.Licence;
using Talderia.Dorsavan.Main.Statistics;

namespace Talderia.Dorsavan.Main
{
    /// <summary>
    /// The viewer's start: the settings and culture, the WaDb database (local.data2Db.
    /// waDbConnectionString) as MainWindow.DataProvider, the licence as MainWindow.LicenceManager,
    /// the GUI run statistics, then the main window; when WaDb holds more computers than the
    /// licence allows, the too-many-computers dialog comes first and the main window opens once
    /// enough are removed (DeleteComputersCompleted). On exit the run time, the view settings and
    /// the time of this run are saved.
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
            Talderia.Dorsavan.Main.MainWindow.LicenceManager = new LicenceManager(DorsavanConfiguration, _dateTimeProvider);

            _statisticManager = new StatisticManager();
            _statisticManager.StartGui();

            // The dialog reads the licence through MainViewModel.Instance, so the view model is
            // made first.
            MainViewModel viewModel = new MainViewModel(DorsavanConfiguration.Load(), _dateTimeProvider);
            List<Computer> computers = Talderia.Dorsavan.Main.MainWindow.DataProvider.GetComputers();
            if (Talderia.Dorsavan.Main.MainWindow.LicenceManager.IsComputerOverload(computers.Count))
            {
                ShutdownMode = ShutdownMode.OnExplicitShutdown;
                Licence1SelectActionWindow window = new Licence1SelectActionWindow();
                window.SetVm(new Licence1ViewModel { Computers = computers });
                window.Show();
                return;
            }
            ShowMainWindow(viewModel);
        }

        /// <summary>
        /// The start goes on once the too-many-computers dialog has removed enough computers (or a
        /// new licence covers them): the main window opens with WaDb read again, in place of one
        /// that is open.
        /// </summary>
        public void DeleteComputersCompleted()
        {
            ShowMainWindow(new MainViewModel(DorsavanConfiguration.Load(), _dateTimeProvider));
        }

        private void ShowMainWindow(MainViewModel viewModel)
        {
            Window previous = MainWindow;
            MainWindow window = new MainWindow(viewModel);
            MainWindow = window;
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            window.Show();
            if (previous != null && previous.IsVisible)
            {
                previous.Close();
            }

            LicenceManager licenceManager = Talderia.Dorsavan.Main.MainWindow.LicenceManager;
            if (licenceManager.HasNotifyPanel)
            {
                viewModel.LicencePanelViewModel.DisplayNotifyPanel(licenceManager.LicenceInfo);
            }
            licenceManager.PopUpManager.Start(viewModel.LicencePanelViewModel.DisplayLicencePopUp);
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            if (_statisticManager == null)
            {
                return;
            }
            Talderia.Dorsavan.Main.MainWindow.LicenceManager.PopUpManager.Stop();
            _statisticManager.StopGui();
            if (MainViewModel.Instance != null)
            {
                DorsavanConfiguration.Save(MainViewModel.Instance.GetConfigModel());
            }
            DorsavanConfiguration.SaveLastGuiRun();
        }
    }
}

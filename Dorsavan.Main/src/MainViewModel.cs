using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight;
using Talderia.Dorsavan.Configuration;
using Talderia.Dorsavan.Data;
using Talderia.Dorsavan.DataLayer;
using Talderia.Dorsavan.Interfaces;
using Talderia.Dorsavan.LineChartLibrary.Graph;
using Talderia.Dorsavan.Main.Controls;
using Talderia.Dorsavan.Main.Controls.List.Controls;
using Talderia.Dorsavan.Main.Licence.Panels;
using Talderia.Dorsavan.Main.Report;
using Talderia.Dorsavan.Navigation;
using Talderia.Dorsavan.PieGraph;
using Talderia.Dorsavan.StartScreen;

namespace Talderia.Dorsavan.Main
{
    /// <summary>
    /// The main window's view model. Every change of what is shown (dates, step, users and
    /// computers, screen, chart type) becomes a history snapshot; applying a snapshot sets the
    /// toolbar and side panel from it and reloads the lists and charts from MainWindow.DataProvider.
    /// </summary>
    public class MainViewModel : ViewModelBase, IMainViewModel
    {
        private readonly ConfigModel _configModel;
        private readonly List<User> _users;
        private readonly List<Computer> _computers;
        private EScreenMode _mainScreenMode;
        private bool _isDockedPanel;

        /// <summary>
        /// The constructor sets this, so the most recently built MainViewModel is the one it holds.
        /// </summary>
        public static MainViewModel Instance { get; private set; }

        public DateTimeProvider DateTimeProvider { get; private set; }
        public MenuViewModel MenuViewModel { get; private set; }
        public LicencePanelViewModel LicencePanelViewModel { get; private set; }
        public SelectedTabManager SelectedTabManager { get; private set; }
        public ToolBarWithIntervalsViewModel ToolBarWithIntervalsViewModel { get; private set; }
        public SelectUserOrComputerViewModel SelectUserOrComputerViewModel { get; private set; }
        public ObservableCollection<UserRow> UserList { get; private set; }
        public ObservableCollection<ComputerRow> ComputerList { get; private set; }
        public IHistoryManager<HistorySnapShot> NavigationHistory { get; private set; }
        public GraphControlViewModel GraphControlViewModel { get; private set; }
        public PieChartViewModel PieChartViewModel { get; private set; }
        public HomeScreenViewModel HomeScreenViewModel { get; private set; }
        public DomainsViewModel Domains { get; private set; }
        public AppsViewModel Apps { get; private set; }
        public PausesViewModel Pauses { get; private set; }

        public double MainWindowWidth { get; set; }

        public EScreenMode MainScreenMode
        {
            get { return _mainScreenMode; }
            private set
            {
                _mainScreenMode = value;
                RaisePropertyChanged(() => MainScreenMode);
                RaisePropertyChanged(() => IsHomeScreen);
            }
        }

        public bool IsHomeScreen
        {
            get { return MainScreenMode == EScreenMode.Home; }
        }

        public bool IsDockedPanel
        {
            get { return _isDockedPanel; }
            set
            {
                _isDockedPanel = value;
                // The value is written to the configuration at once, so GetConfigModel does not
                // need to copy it.
                _configModel.IsDockedSideBar = value;
                RaisePropertyChanged(() => IsDockedPanel);
            }
        }

        /// <summary>
        /// Reads the users and computers and opens on the home screen: all of them selected, the
        /// last seven days by days, the settings' time of day, days of week and chart type.
        /// </summary>
        public MainViewModel(ConfigModel configModel, DateTimeProvider dateTimeProvider)
        {
            // This is set before the child view models below are built, so anything reading
            // Instance meanwhile gets this object.
            Instance = this;
            _configModel = configModel;
            _isDockedPanel = configModel.IsDockedSideBar;
            DateTimeProvider = dateTimeProvider;

            MenuViewModel = new MenuViewModel(this);
            LicencePanelViewModel = new LicencePanelViewModel();
            SelectedTabManager = new SelectedTabManager();
            ToolBarWithIntervalsViewModel = new ToolBarWithIntervalsViewModel(this);
            GraphControlViewModel = new GraphControlViewModel(this, () => null);
            PieChartViewModel = new PieChartViewModel();
            HomeScreenViewModel = new HomeScreenViewModel(this);

            // Users and computers are read once. _users stays the full set for SwitchToAllUsers
            // and the home screen.
            _users = MainWindow.DataProvider.GetUsers();
            // Ticking a row calls SelectionChanged, which records a snapshot.
            UserList = new ObservableCollection<UserRow>(_users.Select(u => new UserRow(u, SelectionChanged)));
            _computers = MainWindow.DataProvider.GetComputers();
            ComputerList = new ObservableCollection<ComputerRow>(_computers.Select(c => new ComputerRow(c, SelectionChanged)));
            SelectUserOrComputerViewModel = new SelectUserOrComputerViewModel(this);

            Domains = new DomainsViewModel(this);
            Apps = new AppsViewModel(this);
            Pauses = new PausesViewModel(this);

            DateTime today = DateTimeProvider.Now().Date;
            // From is six days before today and To is today, so the range covers seven days. For
            // example, day 10 gives days 4 through 10.
            HistorySnapShot home = new HistorySnapShot
            {
                MainScreenMode = EScreenMode.Home,
                From = today.AddDays(-6),
                To = today,
                FromTime = configModel.FromTime,
                ToTime = configModel.ToTime,
                SelectedDays = configModel.DaysOfWeek,
                SelectedInterval = ESelectedInterval.Month,
                GraphType = configModel.GraphType,
                SelectedUsers = new UserList(_users),
                SelectedComputers = new ComputerList(_computers)
            };
            // These are sorted like the ids SelectionChanged orders, so two snapshots of the same
            // selection hold their ids in the same order.
            home.SelectedUsers.Sort();
            home.SelectedComputers.Sort();
            NavigationHistory = new HistoryManager<HistorySnapShot>(home);
            // Refresh re-applies whatever snapshot the history makes current, without adding a new
            // one.
            NavigationHistory.Refresh = () => ApplySnapShot(NavigationHistory.Current);
            ApplySnapShot(NavigationHistory.Current);
        }

        #region IMainViewModel

        /// <summary>
        /// With createHistorySnapShot false, the new range is shown but not recorded, so the
        /// history's current snapshot keeps the older one.
        /// </summary>
        public void SetFromToAndRefreshUI(DateTime from, DateTime to, ESelectedInterval interval, TimeSpan? selectedTime, bool createHistorySnapShot)
        {
            HistorySnapShot snapShot = CreateSnapShot();
            snapShot.From = from;
            snapShot.To = to;
            snapShot.SelectedInterval = interval;
            snapShot.SelectedTime = selectedTime;
            Show(snapShot, createHistorySnapShot);
        }

        public void SwitchToUser(long userId)
        {
            HistorySnapShot snapShot = CreateSnapShot();
            snapShot.MainScreenMode = EScreenMode.Detail;
            // Only the users change to this one id; the selected computers stay as they are.
            snapShot.SelectedUsers = new UserList { userId };
            Show(snapShot, true);
        }

        public void SwitchToAllUsers()
        {
            HistorySnapShot snapShot = CreateSnapShot();
            snapShot.MainScreenMode = EScreenMode.Detail;
            // All users come from _users, not from the ticked rows.
            snapShot.SelectedUsers = new UserList(_users);
            snapShot.SelectedUsers.Sort();
            Show(snapShot, true);
        }

        #endregion

        public void SetInterval(DateTime from, DateTime to, TimeSpan fromTime, TimeSpan toTime, EDayOfWeek days, ESelectedInterval interval)
        {
            HistorySnapShot snapShot = CreateSnapShot();
            snapShot.From = from;
            snapShot.To = to;
            snapShot.FromTime = fromTime;
            snapShot.ToTime = toTime;
            snapShot.SelectedDays = days;
            snapShot.SelectedInterval = interval;
            // A new interval drops any selected time.
            snapShot.SelectedTime = null;
            Show(snapShot, true);
        }

        public void SetGraphType(EGraphType graphType)
        {
            HistorySnapShot snapShot = CreateSnapShot();
            snapShot.GraphType = graphType;
            Show(snapShot, true);
        }

        public void CloseDatePanel()
        {
            ToolBarWithIntervalsViewModel.IsDatePanelOpen = false;
        }

        /// <summary>
        /// Reloads what the current screen shows.
        /// </summary>
        public void UpdateData()
        {
            // The home screen reloads only its charts; the domain, application and pause lists are
            // left as they were.
            if (IsHomeScreen)
            {
                UpdateHomeScreen();
                return;
            }
            Domains.LoadList(true);
            Apps.LoadList(true);
            Pauses.LoadList(true);
            UpdateLineGraph();
        }

        /// <summary>
        /// The chart and the totals of the open tabs for the selected users and computers.
        /// </summary>
        public void UpdateLineGraph()
        {
            ToolBarWithIntervalsModel model = ToolBarWithIntervalsViewModel.Model;
            List<SnapShot2> data = GetChartData(new List<long>(SelectUserOrComputerViewModel.SelectUserViewModel.SelectedUserList));
            GraphControlViewModel.Set(data, model.From, model.To, model.FromTime, model.SelectedInterval, model.GraphType, model.SelectedTime);
            // Each total adds up every point of the data, so empty data gives four zero durations.
            PieChartViewModel.Set(Sum(data, p => p.Working), Sum(data, p => p.Neutral), Sum(data, p => p.NonWorking), Sum(data, p => p.Pause));
        }

        /// <summary>
        /// Writes the report of what is shown (HTML and PDF) into the temp folder
        /// "Dorsavan.Report", with the charts as graph.png (and graph{i}.png per user on the home
        /// screen), and opens it.
        /// </summary>
        public void GenerateReport()
        {
            // The same folder is used every time, so each report overwrites the files written by
            // the previous one.
            string folder = Path.Combine(Path.GetTempPath(), "Dorsavan.Report");
            try
            {
                Directory.CreateDirectory(folder);
                // On the home screen, the overview chart is the one saved as graph.png.
                GraphControlViewModel chart = IsHomeScreen ? HomeScreenViewModel.Overview.GraphVM : GraphControlViewModel;
                SaveChart(chart, Path.Combine(folder, "graph.png"));
                if (IsHomeScreen)
                {
                    for (int i = 0; i < HomeScreenViewModel.Data.Count; i++)
                    {
                        // The file index follows the order of Data. For example, the third user's
                        // chart becomes graph2.png.
                        SaveChart(HomeScreenViewModel.Data[i].GraphVM, Path.Combine(folder, "graph" + i + ".png"));
                    }
                }
                new ReportGenerator().Generate(folder, this);
            }
            catch (Exception ex)
            {
                // Any failure, whether creating the folder, saving an image or generating the
                // report, ends in this message and is not rethrown.
                MessageBox.Show(Application.Current.MainWindow, ex.Message, Resources.Resources.ToolBar_Reports_ToolTip, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The view settings that App saves on exit.
        /// </summary>
        public ConfigModel GetConfigModel()
        {
            // Only the time of day, days of week and chart type go back to the configuration;
            // dates, selection and screen do not.
            ToolBarWithIntervalsModel model = ToolBarWithIntervalsViewModel.Model;
            _configModel.FromTime = model.FromTime;
            _configModel.ToTime = model.ToTime;
            _configModel.DaysOfWeek = model.DayOfWeek;
            _configModel.GraphType = model.GraphType;
            return _configModel;
        }

        private static void SaveChart(GraphControlViewModel chart, string fileName)
        {
            // Without a SaveGraphToImage delegate, no image is written for this chart and the
            // report still goes on.
            if (chart.SaveGraphToImage != null)
            {
                chart.SaveGraphToImage(fileName, chart);
            }
        }

        /// <summary>
        /// A tick in the side panel: the ticked users and computers become a snapshot.
        /// </summary>
        private void SelectionChanged()
        {
            HistorySnapShot snapShot = CreateSnapShot();
            snapShot.SelectedUsers = new UserList();
            // Ids are ordered here so the snapshot matches those built from the sorted lists.
            snapShot.SelectedUsers.AddRange(UserList.Where(u => u.IsSelected).Select(u => u.Id).OrderBy(id => id));
            snapShot.SelectedComputers = new ComputerList();
            snapShot.SelectedComputers.AddRange(ComputerList.Where(c => c.IsSelected).Select(c => c.Id).OrderBy(id => id));
            Show(snapShot, true);
        }

        /// <summary>
        /// What is shown now, which may be newer than the history's current snapshot (a home-screen
        /// chart zooms without one).
        /// </summary>
        private HistorySnapShot CreateSnapShot()
        {
            // This reads the toolbar model and the side panel, which include changes made since
            // the history's last snapshot.
            ToolBarWithIntervalsModel model = ToolBarWithIntervalsViewModel.Model;
            HistorySnapShot snapShot = new HistorySnapShot
            {
                MainScreenMode = MainScreenMode,
                From = model.From,
                To = model.To,
                FromTime = model.FromTime,
                ToTime = model.ToTime,
                SelectedTime = model.SelectedTime,
                SelectedDays = model.DayOfWeek,
                SelectedInterval = model.SelectedInterval,
                GraphType = model.GraphType
            };
            snapShot.SelectedUsers.AddRange(SelectUserOrComputerViewModel.SelectUserViewModel.SelectedUserList);
            snapShot.SelectedComputers.AddRange(SelectUserOrComputerViewModel.SelectComputerViewModel.SelectedComputerList);
            return snapShot;
        }

        private void Show(HistorySnapShot snapShot, bool createHistorySnapShot)
        {
            if (createHistorySnapShot)
            {
                // The snapshot is recorded before it is applied, so the history's current snapshot
                // is already the one being shown.
                NavigationHistory.AddSnapShot(snapShot);
            }
            ApplySnapShot(snapShot);
        }

        private void ApplySnapShot(HistorySnapShot snapShot)
        {
            ToolBarWithIntervalsModel model = ToolBarWithIntervalsViewModel.Model;
            // The model and the selection must be set before UpdateData, because GetChartData
            // reads both.
            model.From = snapShot.From;
            model.To = snapShot.To;
            model.FromTime = snapShot.FromTime;
            model.ToTime = snapShot.ToTime;
            model.DayOfWeek = snapShot.SelectedDays;
            model.SelectedInterval = snapShot.SelectedInterval;
            model.SelectedTime = snapShot.SelectedTime;
            model.GraphType = snapShot.GraphType;
            SelectUserOrComputerViewModel.Set(snapShot);
            // The screen mode must be set before UpdateData, which branches on IsHomeScreen.
            MainScreenMode = snapShot.MainScreenMode;
            ToolBarWithIntervalsViewModel.Refresh();
            UpdateData();
        }

        private void UpdateHomeScreen()
        {
            ToolBarWithIntervalsModel model = ToolBarWithIntervalsViewModel.Model;
            UserList selected = SelectUserOrComputerViewModel.SelectUserViewModel.SelectedUserList;
            // The home items follow the order of _users, keeping only the selected users.
            HomeScreenViewModel.SetUsers(_users.Where(u => selected.Contains(u.Id)));

            // The overview covers all selected users, and each item covers one user. Both use the
            // selected computers.
            SetHomeScreenItem(HomeScreenViewModel.Overview, GetChartData(new List<long>(selected)));
            foreach (HomeScreenItemViewModel item in HomeScreenViewModel.Data)
            {
                SetHomeScreenItem(item, GetChartData(new List<long> { item.User.Id }));
            }
        }

        private void SetHomeScreenItem(HomeScreenItemViewModel item, List<SnapShot2> data)
        {
            ToolBarWithIntervalsModel model = ToolBarWithIntervalsViewModel.Model;
            item.GraphVM.Set(data, model.From, model.To, model.FromTime, model.SelectedInterval, model.GraphType, model.SelectedTime);
            item.SumVM.Set(data);
        }

        private List<SnapShot2> GetChartData(List<long> userIds)
        {
            ToolBarWithIntervalsModel model = ToolBarWithIntervalsViewModel.Model;
            RawData raw = MainWindow.DataProvider.GetChartSeries(model.From, model.To, model.FromTime, model.ToTime, model.DayOfWeek,
                userIds, SelectUserOrComputerViewModel.SelectComputerViewModel.SelectedComputerList, model.SelectedInterval);
            // Only the open tabs are added into the snapshots.
            return raw.GetSnapShots(SelectedTabManager.Model.SelectedTabs);
        }

        private static TimeSpan Sum(List<SnapShot2> data, Func<SnapShot2, TimeSpan> part)
        {
            // Starting from TimeSpan.Zero makes an empty list sum to zero.
            return data.Aggregate(TimeSpan.Zero, (sum, point) => sum + part(point));
        }
    }
}

using System;
using System.Globalization;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Talderia.Dorsavan.Data;

namespace Talderia.Dorsavan.Main.Controls
{
    /// <summary>
    /// The interval that the lists and the chart show: dates, time of day, days of week, the
    /// chart's step and a selected hour.
    /// </summary>
    public class ToolBarWithIntervalsModel
    {
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public TimeSpan FromTime { get; set; }
        public TimeSpan ToTime { get; set; }
        public EDayOfWeek DayOfWeek { get; set; }
        public ESelectedInterval SelectedInterval { get; set; }
        public TimeSpan? SelectedTime { get; set; }
        public EGraphType GraphType { get; set; }
    }

    /// <summary>
    /// The toolbar: history navigation, home, refresh, report, the chart's step (hour, day, week)
    /// and type, and the date panel where the dates, times and days are chosen.
    /// </summary>
    public class ToolBarWithIntervalsViewModel : ViewModelBase
    {
        private bool _isDatePanelOpen;
        private DateTime _panelFrom;
        private DateTime _panelTo;
        private string _panelFromTime;
        private string _panelToTime;
        private string _validationMessage;

        public MainViewModel Parent { get; private set; }
        public ToolBarWithIntervalsModel Model { get; private set; }
        public NavigateViewModel NavigateViewModel { get; private set; }
        public IntervalDayOfWeekViewModel IntervalDayOfWeekViewModel { get; private set; }

        public RelayCommand HomeCommand { get; private set; }
        public RelayCommand RefreshCommand { get; private set; }
        public RelayCommand ReportCommand { get; private set; }
        public RelayCommand<ESelectedInterval> ChangeIntervalCommand { get; private set; }
        public RelayCommand<EGraphType> ChangeGraphTypeCommand { get; private set; }
        public RelayCommand OpenDatePanelCommand { get; private set; }
        public RelayCommand ApplyDatePanelCommand { get; private set; }
        public RelayCommand CancelDatePanelCommand { get; private set; }

        /// <summary>
        /// The shown interval as text, e.g. "4.3.2024 - 10.3.2024, 0:00 - 24:00".
        /// </summary>
        public string IntervalText
        {
            get
            {
                // Times go through FormatTime, so a full day ends at "24:00" rather than
                // TimeSpan's "1.00:00:00".
                return string.Format("{0:d} - {1:d}, {2} - {3}", Model.From, Model.To, FormatTime(Model.FromTime), FormatTime(Model.ToTime));
            }
        }

        public bool IsDatePanelOpen
        {
            get { return _isDatePanelOpen; }
            set { _isDatePanelOpen = value; RaisePropertyChanged(() => IsDatePanelOpen); }
        }

        public DateTime PanelFrom
        {
            get { return _panelFrom; }
            set { _panelFrom = value; RaisePropertyChanged(() => PanelFrom); }
        }

        public DateTime PanelTo
        {
            get { return _panelTo; }
            set { _panelTo = value; RaisePropertyChanged(() => PanelTo); }
        }

        public string PanelFromTime
        {
            get { return _panelFromTime; }
            set { _panelFromTime = value; RaisePropertyChanged(() => PanelFromTime); }
        }

        public string PanelToTime
        {
            get { return _panelToTime; }
            set { _panelToTime = value; RaisePropertyChanged(() => PanelToTime); }
        }

        public string ValidationMessage
        {
            get { return _validationMessage; }
            set { _validationMessage = value; RaisePropertyChanged(() => ValidationMessage); }
        }

        public ToolBarWithIntervalsViewModel(MainViewModel parent)
        {
            Parent = parent;
            Model = new ToolBarWithIntervalsModel();
            NavigateViewModel = new NavigateViewModel(this);
            IntervalDayOfWeekViewModel = new IntervalDayOfWeekViewModel(this);

            HomeCommand = new RelayCommand(() => Parent.NavigationHistory.Home());
            RefreshCommand = new RelayCommand(() => Parent.UpdateData());
            ReportCommand = new RelayCommand(() => Parent.GenerateReport());
            // An hour step shows one day only.
            ChangeIntervalCommand = new RelayCommand<ESelectedInterval>(ChangeIntervalAction,
                interval => interval != ESelectedInterval.Day || Model.From.Date == Model.To.Date);
            ChangeGraphTypeCommand = new RelayCommand<EGraphType>(ChangeGraphTypeAction);
            OpenDatePanelCommand = new RelayCommand(OpenDatePanelAction);
            ApplyDatePanelCommand = new RelayCommand(ApplyDatePanelAction);
            CancelDatePanelCommand = new RelayCommand(() => IsDatePanelOpen = false);
        }

        /// <summary>
        /// Called when the model has changed.
        /// </summary>
        public void Refresh()
        {
            RaisePropertyChanged(() => IntervalText);
            // Without this call, the Day button keeps the enabled state from the previous dates.
            ChangeIntervalCommand.RaiseCanExecuteChanged();
            NavigateViewModel.UpdateButtonsState();
        }

        private void ChangeIntervalAction(ESelectedInterval interval)
        {
            // Keeps the current dates and changes only the step.
            Parent.SetFromToAndRefreshUI(Model.From, Model.To, interval, null, true);
        }

        private void ChangeGraphTypeAction(EGraphType graphType)
        {
            Parent.SetGraphType(graphType);
        }

        private void OpenDatePanelAction()
        {
            // The panel edits copies. Model changes only through Apply, so Cancel just closes and
            // discards them.
            PanelFrom = Model.From;
            PanelTo = Model.To;
            PanelFromTime = FormatTime(Model.FromTime);
            PanelToTime = FormatTime(Model.ToTime);
            IntervalDayOfWeekViewModel.SelectedDays = Model.DayOfWeek;
            ValidationMessage = null;
            // A toggle: a second click closes the panel, and the copies are reloaded from Model on
            // both clicks.
            IsDatePanelOpen = !IsDatePanelOpen;
        }

        /// <summary>
        /// Takes the panel's dates, times ("h:mm", up to "24:00") and days. A multi-day range
        /// shown by hours turns to days.
        /// </summary>
        private void ApplyDatePanelAction()
        {
            TimeSpan fromTime, toTime;
            // Rejected: a from date after the to date, a time that doesn't parse, or a time range
            // that is empty or reversed (equal times count as empty).
            if (PanelFrom.Date > PanelTo.Date || !TryParseTime(PanelFromTime, out fromTime) || !TryParseTime(PanelToTime, out toTime) || fromTime >= toTime)
            {
                // The panel stays open with the message, and Model is left unchanged.
                ValidationMessage = Resources.Resources.ToolBar_SelectDatePanel_Validation_InvalidInterval;
                return;
            }

            ESelectedInterval interval = Model.SelectedInterval;
            // An hour step needs a single date, as ChangeIntervalCommand requires, so a range of
            // several days falls back to Month.
            if (interval == ESelectedInterval.Day && PanelFrom.Date != PanelTo.Date)
            {
                interval = ESelectedInterval.Month;
            }
            IsDatePanelOpen = false;
            // .Date drops any time part the date pickers carry; the times travel separately.
            Parent.SetInterval(PanelFrom.Date, PanelTo.Date, fromTime, toTime, IntervalDayOfWeekViewModel.SelectedDays, interval);
        }

        private static string FormatTime(TimeSpan time)
        {
            // Hours come from TotalHours, so 24 h prints "24:00"; 9 h 5 min prints "9:05".
            return string.Format("{0}:{1:00}", (int)time.TotalHours, time.Minutes);
        }

        private static bool TryParseTime(string text, out TimeSpan time)
        {
            // On any failure, time stays at zero.
            time = TimeSpan.Zero;
            if (text == null)
            {
                return false;
            }
            string[] parts = text.Trim().Split(':');
            int hours, minutes;
            // Exactly one colon. NumberStyles.None takes digits only, so parts such as "-1" or "9
            // " (a space inside the text) fail. Minutes go from 0 to 59; hours have no upper limit
            // here.
            if (parts.Length != 2 || !int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out hours)
                || !int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out minutes) || minutes > 59)
            {
                return false;
            }
            // Hours above 23 give a span longer than a day. E.g. "25:00" parses here, then the
            // check below rejects it.
            time = new TimeSpan(hours, minutes, 0);
            // "24:00" is the latest time accepted; "24:01" fails.
            return time <= TimeSpan.FromHours(24);
        }
    }
}

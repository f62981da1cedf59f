/*
 * Holds a set of weekdays as EDayOfWeek flags, starting as Monday to Friday, and exposes one
 * read-only boolean per day for binding. SwitchDayCommand toggles a single day and notifies only
 * that day's property. Assigning SelectedDays replaces the whole set and notifies all seven day
 * properties. The parent view model is required and stored but not otherwise used here.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Talderia.Dorsavan.Data;

namespace Talderia.Dorsavan.Main.Controls
{
    public class IntervalDayOfWeekViewModel : ViewModelBase
    {
        /// <summary>
        /// Each day is treated as its own bit, so HasFlag and XOR can test and flip days
        /// independently.
        /// </summary>
        private EDayOfWeek _selectedDays = EDayOfWeek.Monday | EDayOfWeek.Tuesday | EDayOfWeek.Wednesday | EDayOfWeek.Thursday | EDayOfWeek.Friday;
        private ToolBarWithIntervalsViewModel _parent;

        public EDayOfWeek SelectedDays
        {
            get { return _selectedDays; }
            // Any number of bits may differ from the old value, so all seven per-day properties
            // are refreshed.
            set
            {
                _selectedDays = value;
                RaisePropertyChanged(() => IsMondaySelected);
                RaisePropertyChanged(() => IsTuesdaySelected);
                RaisePropertyChanged(() => IsWednesdaySelected);
                RaisePropertyChanged(() => IsThursdaySelected);
                RaisePropertyChanged(() => IsFridaySelected);
                RaisePropertyChanged(() => IsSaturdaySelected);
                RaisePropertyChanged(() => IsSundaySelected);
            }
        }

        public bool IsMondaySelected
        {
            // True whenever the Monday bit is set, whatever other days are set with it.
            get { return _selectedDays.HasFlag(EDayOfWeek.Monday); }
        }

        public bool IsTuesdaySelected
        {
            get { return _selectedDays.HasFlag(EDayOfWeek.Tuesday); }
        }

        public bool IsWednesdaySelected
        {
            get { return _selectedDays.HasFlag(EDayOfWeek.Wednesday); }
        }

        public bool IsThursdaySelected
        {
            get { return _selectedDays.HasFlag(EDayOfWeek.Thursday); }
        }

        public bool IsFridaySelected
        {
            get { return _selectedDays.HasFlag(EDayOfWeek.Friday); }
        }

        public bool IsSaturdaySelected
        {
            get { return _selectedDays.HasFlag(EDayOfWeek.Saturday); }
        }

        public bool IsSundaySelected
        {
            get { return _selectedDays.HasFlag(EDayOfWeek.Sunday); }
        }

        public RelayCommand<EDayOfWeek> SwitchDayCommand { get; private set; }

        public IntervalDayOfWeekViewModel(ToolBarWithIntervalsViewModel parent)
        {
            if (parent == null)
                throw new ArgumentNullException("parent");

            _parent = parent;

            // The command parameter is the day to toggle.
            SwitchDayCommand = new RelayCommand<EDayOfWeek>(SwitchDayAction);
        }

        private void SwitchDayAction(EDayOfWeek dayOfWeek)
        {
            // XOR flips only the given bit: weekdays ^ Saturday adds Saturday, and weekdays ^
            // Monday removes Monday.
            _selectedDays ^= dayOfWeek;

            // A value matching no single day, such as several days combined, reaches default and
            // throws, after the flip above has already been applied.
            switch (dayOfWeek)
            {
                case EDayOfWeek.Monday:
                    RaisePropertyChanged(() => IsMondaySelected);
                    break;
                case EDayOfWeek.Tuesday:
                    RaisePropertyChanged(() => IsTuesdaySelected);
                    break;
                case EDayOfWeek.Wednesday:
                    RaisePropertyChanged(() => IsWednesdaySelected);
                    break;
                case EDayOfWeek.Thursday:
                    RaisePropertyChanged(() => IsThursdaySelected);
                    break;
                case EDayOfWeek.Friday:
                    RaisePropertyChanged(() => IsFridaySelected);
                    break;
                case EDayOfWeek.Saturday:
                    RaisePropertyChanged(() => IsSaturdaySelected);
                    break;
                case EDayOfWeek.Sunday:
                    RaisePropertyChanged(() => IsSundaySelected);
                    break;
                default:
                    throw new InvalidOperationException();
            }
        }
    }
}

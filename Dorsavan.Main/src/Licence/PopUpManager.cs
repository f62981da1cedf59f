using System;
using System.Threading;
using Talderia.Dorsavan.Configuration;
using Talderia.Dorsavan.Interfaces;
using Talderia.Dorsavan.Main.ServiceReference;

namespace Talderia.Dorsavan.Main.Licence
{
    /// <summary>
    /// The licence reminder: every hour, and once at start, it pops up the licence window when the
    /// last reminder of the current state (the appData.gui.notify.* times of the configuration) is
    /// a day old or was never shown. States without a notify time (Full, Free, Undefined) are
    /// never reminded.
    /// </summary>
    public class PopUpManager
    {
        private static readonly TimeSpan CHECK_INTERVAL = TimeSpan.FromHours(1);
        private static readonly TimeSpan REMIND_AFTER = TimeSpan.FromDays(1);

        private readonly DorsavanConfiguration _configuration;
        private readonly DateTimeProvider _dateTimeProvider;
        private readonly Func<LicenceInfoModel> _licenceInfo;
        private Action<LicenceInfoModel> _displayPopUp;
        private Timer _timer;

        public PopUpManager(DorsavanConfiguration configuration, DateTimeProvider dateTimeProvider, Func<LicenceInfoModel> licenceInfo)
        {
            _configuration = configuration;
            _dateTimeProvider = dateTimeProvider;
            _licenceInfo = licenceInfo;
        }

        /// <summary>
        /// Starts the reminders; displayPopUp shows the pop-up and returns when it is closed.
        /// </summary>
        public void Start(Action<LicenceInfoModel> displayPopUp)
        {
            Stop();
            _displayPopUp = displayPopUp;
            _timer = new Timer(state => CheckReminder(_displayPopUp), null, TimeSpan.Zero, CHECK_INTERVAL);
        }

        public void Stop()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        /// <summary>
        /// Pops the reminder up when it is due; the time is stored first, so a reminder still open
        /// at the next check is not shown twice.
        /// </summary>
        public bool CheckReminder(Action<LicenceInfoModel> displayPopUp)
        {
            LicenceInfoModel licenceInfo = _licenceInfo();
            DateTime now = _dateTimeProvider.Now();
            DateTime? last;
            if (!TryLoadLast(licenceInfo.LicenceState, out last))
            {
                return false;
            }
            if (last.HasValue && now - last.Value < REMIND_AFTER)
            {
                return false;
            }
            SaveLast(licenceInfo.LicenceState, now);
            displayPopUp(licenceInfo);
            return true;
        }

        private bool TryLoadLast(ELicenceStateAdvanced state, out DateTime? last)
        {
            switch (state)
            {
                case ELicenceStateAdvanced.Trial: last = _configuration.LoadLastTrial(); return true;
                case ELicenceStateAdvanced.ExpiredTrial: last = _configuration.LoadLastExpiredTrial(); return true;
                case ELicenceStateAdvanced.Sales: last = _configuration.LoadLastSales(); return true;
                case ELicenceStateAdvanced.ExpiredSales: last = _configuration.LoadLastExpiredSales(); return true;
                case ELicenceStateAdvanced.Expired30: last = _configuration.LoadLastExpired30(); return true;
                case ELicenceStateAdvanced.ExpiredFull: last = _configuration.LoadLastExpiredFull(); return true;
                case ELicenceStateAdvanced.ExpiredFree: last = _configuration.LoadLastExpiredFree(); return true;
                case ELicenceStateAdvanced.ExpiredFree40: last = _configuration.LoadLastExpiredFree40(); return true;
                default: last = null; return false;
            }
        }

        private void SaveLast(ELicenceStateAdvanced state, DateTime time)
        {
            switch (state)
            {
                case ELicenceStateAdvanced.Trial: _configuration.SaveLastTrial(time); break;
                case ELicenceStateAdvanced.ExpiredTrial: _configuration.SaveLastExpiredTrial(time); break;
                case ELicenceStateAdvanced.Sales: _configuration.SaveLastSales(time); break;
                case ELicenceStateAdvanced.ExpiredSales: _configuration.SaveLastExpiredSales(time); break;
                case ELicenceStateAdvanced.Expired30: _configuration.SaveLastExpired30(time); break;
                case ELicenceStateAdvanced.ExpiredFull: _configuration.SaveLastExpiredFull(time); break;
                case ELicenceStateAdvanced.ExpiredFree: _configuration.SaveLastExpiredFree(time); break;
                case ELicenceStateAdvanced.ExpiredFree40: _configuration.SaveLastExpiredFree40(time); break;
            }
        }
    }
}

using Talderia.Dorsavan.Configuration;
using Talderia.Dorsavan.Interfaces;
using Talderia.Dorsavan.Main.ServiceReference;

namespace Talderia.Dorsavan.Main.Licence
{
    /// <summary>
    /// The viewer's licence: the stored licence as read at start and after each new licence
    /// number, and the reminders of it.
    /// </summary>
    public class LicenceManager
    {
        public LicenceInfoModel LicenceInfo { get; private set; }
        public PopUpManager PopUpManager { get; private set; }

        /// <summary>
        /// The free edition (renewed for free, without the wizard and the advanced setting).
        /// </summary>
        public bool IsFreeLicence
        {
            get
            {
                ELicenceStateAdvanced state = LicenceInfo.LicenceState;
                return state == ELicenceStateAdvanced.Free || state == ELicenceStateAdvanced.ExpiredFree || state == ELicenceStateAdvanced.ExpiredFree40;
            }
        }

        /// <summary>
        /// Whether LicencePanelViewModel has a panel for the state.
        /// </summary>
        public bool HasNotifyPanel
        {
            get { return LicenceInfo.LicenceState != ELicenceStateAdvanced.Full && LicenceInfo.LicenceState != ELicenceStateAdvanced.Undefined; }
        }

        public LicenceManager(DorsavanConfiguration configuration, DateTimeProvider dateTimeProvider)
        {
            LicenceInfo = new LicenceInfoModel();
            PopUpManager = new PopUpManager(configuration, dateTimeProvider, () => LicenceInfo);
        }

        /// <summary>
        /// Reads the stored licence again (after a new licence number).
        /// </summary>
        public void Reload()
        {
            LicenceInfo = new LicenceInfoModel();
        }

        /// <summary>
        /// More computers than the licence allows; a licence that names no count limits nothing.
        /// </summary>
        public bool IsComputerOverload(int computerCount)
        {
            return LicenceInfo.ComputerCount.HasValue && computerCount > LicenceInfo.ComputerCount.Value;
        }
    }
}

using System;
using System.Diagnostics;
using Licence;
using Talderia.Dorsavan.Main.ServiceReference;

namespace Talderia.Dorsavan.Main.Licence
{
    /// <summary>
    /// The stored licence as Licence (016) reads it when the model is made. A licence that Licence
    /// cannot read (none stored, a malformed number) is Undefined, with no number, expiration or
    /// computer count.
    /// </summary>
    public class LicenceInfoModel
    {
        public string LicenceNumber { get; set; }
        public DateTime? Expiration { get; set; }
        public int? ComputerCount { get; set; }
        public ELicenceStateAdvanced LicenceState { get; set; }

        /// <summary>
        /// From today to the expiration; negative once expired.
        /// </summary>
        public TimeSpan LicenceValidityDays { get; set; }

        /// <summary>
        /// The state as the viewer names it (LicenceInfo_LicenceState_*).
        /// </summary>
        public string LicenceStateText
        {
            get { return Talderia.Dorsavan.Resources.Resources.ResourceManager.GetString("LicenceInfo_LicenceState_" + LicenceState, Talderia.Dorsavan.Resources.Resources.Culture); }
        }

        public LicenceInfoModel()
        {
            try
            {
                LicenceInfo info = LicenceUtils.GetLicenceInfo();
                LicenceNumber = info.LicenceNumber;
                Expiration = info.LicenceExpiration;
                ComputerCount = (int)info.ComputersCount;
                LicenceState = ToLicenceStateAdvanced(info.LicenceState);
                LicenceValidityDays = info.LicenceValidity;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                LicenceState = ELicenceStateAdvanced.Undefined;
            }
        }

        /// <summary>
        /// Licence's states by their meaning (the numbers differ from the service's).
        /// </summary>
        public static ELicenceStateAdvanced ToLicenceStateAdvanced(LicenceState state)
        {
            switch (state)
            {
                case global::Licence.LicenceState.TRIAL: return ELicenceStateAdvanced.Trial;
                case global::Licence.LicenceState.EXPIRED_TRIAL: return ELicenceStateAdvanced.ExpiredTrial;
                case global::Licence.LicenceState.SALES: return ELicenceStateAdvanced.Sales;
                case global::Licence.LicenceState.EXPIRED_SALES: return ELicenceStateAdvanced.ExpiredSales;
                case global::Licence.LicenceState.FULL: return ELicenceStateAdvanced.Full;
                case global::Licence.LicenceState.EXPIRED_FULL: return ELicenceStateAdvanced.ExpiredFull;
                case global::Licence.LicenceState.EXPIRED_MINUS_30: return ELicenceStateAdvanced.Expired30;
                default: return ELicenceStateAdvanced.Undefined;
            }
        }
    }
}

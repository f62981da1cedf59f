using System;
namespace Licence {
    /// <summary>
    /// Data holder only. Nothing here checks the fields against each other, so IsValid holds
    /// whatever the caller assigned.
    /// </summary>
    public class LicenceInfo {
        public LicenceState LicenceState { get; set; }
        public LicenceType LicenceType { get; set; }
        public string LicenceNumber { get; set; }
        public ulong ComputersCount { get; set; }
        /// <summary>
        /// be careful - type A - real expiration
        /// or type B - approximation (may by GMT)
        /// </summary>
        public DateTime LicenceExpiration { get; set; }
        /// <summary>
        /// valid only for Type B
        /// </summary>
        public TimeSpan LicenceValidity { get; set; }
        public bool IsRegistered { get; set; } // does licence enentry screen appeared
        public bool IsValid { get; set; }
    }
}

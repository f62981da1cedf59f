using System;

using Dorsavan.AppLog;
using Dorsavan.AppEvents;
using Dorsavan.SystemCommunication;



namespace Dorsavan.Licence
{
    /// <summary>
    /// Statická třída pro kontrolu licence. Používá statický přístup do licenčních služeb. 
    /// </summary>
    static class LicenceChecker
    {
        /// <summary>
        /// Metoda vrací true v případě, že licence ještě není propadlá. Jinak vrací false.
        /// </summary>
        internal static bool IsValid()
        {
            // Returns the cached licence state, so the answer reflects the last check rather than
            // a fresh query on each call.
            return global::Licence.LicenceUtils.IsLicenceValidCached();
        }

        private static Random _randomSeed = new Random();
        internal static bool IsRandomValid()
        {
            // Falls back to the random draw only when the licence is not valid; x ^ 1 equals 1
            // only when x is 0, so that branch succeeds only for a zero draw.
            return IsValid() || (((_randomSeed.Next() ^ 1) == 1));
        }
    }
}

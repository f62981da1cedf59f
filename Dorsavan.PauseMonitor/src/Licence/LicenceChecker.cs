using System;
using Licence;

namespace Dorsavan.Licence
{
    /// <summary>
    /// Kontroluje, zda je softvér zaregistrován.
    /// </summary>
    internal static class LicenceChecker
    {
        /// <summary>
        /// Delegates to the cached licence check. The pause monitor loop calls this every 500 ms,
        /// so the check must stay cheap.
        /// </summary>
        internal static bool IsValid()
        {
            return LicenceUtils.IsLicenceValidCached();
        }

        private static Random _randomSeed = new Random();

        /// <summary>
        /// Vrátí náhodně true (při chybě licence) nebo true (při validní licenci)
        /// </summary>
        internal static bool IsRandomValid()
        {
            return IsValid() || (_randomSeed.Next() ^ 1) == 1;
        }
    }
}

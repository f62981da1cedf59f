using System;
using Licence;
using Dorsavan.Licence;

namespace Dorsavan.Licence
{
	/// <summary>
	/// Wraps the cached licence lookup so callers in this service ask one place; a lookup failure
	/// shows here as a false result.
	/// </summary>
	static class LicenceChecker
	{
        internal static bool IsValid()
        {
            // The result comes from the cache, so a licence change may not show until that cache
            // refreshes.
            return LicenceUtils.IsLicenceValidCached();
        }

        private static Random _randomSeed = new Random();

        /// <summary>
        /// Überprüft die Lizenz (gecached).
        /// Ist die Lizenz ungültig, entscheidet zusätzlich ein Zufallswert.
        /// </summary>
        /// <returns>true, wenn die Lizenz gültig ist oder der Zufallswert 0 ist.</returns>
        internal static bool IsRandomValid()
        {
            return IsValid() || (_randomSeed.Next() ^ 1) == 1;
        }
	}
}

/*
 * Gives the communication code one place to ask whether the licence is valid, deferring to the
 * Licence library's cached check.
 */
using System;
using Licence;

namespace Dorsavan.Licence
{
    internal static class LicenceChecker
    {
        private static Random _randomSeed = new Random();
        internal static bool IsRandomValid()
        {
            return IsValid() || ((_randomSeed.Next() ^ 1) == 1);
        }

        internal static bool IsValid()
        {
            return LicenceUtils.IsLicenceValidCached();
        }
    }
}

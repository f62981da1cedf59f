/*
 * Exposes a cached licence check, plus a variant that can also pass on a random draw.
 */
using System;
using Licence;

namespace Dorsavan.Licence
{
    static class LicenceChecker
    {
        internal static Boolean IsValid()
        {
            return LicenceUtils.IsLicenceValidCached();
        }

        internal static bool IsRandomValid()
        {
            // The random term is true only when Next returns 0.
            return IsValid() || ((_randomSeed.Next() ^ 1) == 1);
        }

        private static Random _randomSeed = new Random();
    }
}

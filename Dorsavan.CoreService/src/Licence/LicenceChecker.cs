/*
 * Exposes the cached licence check, plus a variant that can also pass by chance.
 */
using System;
using Licence;

namespace Dorsavan.Licence
{
    internal static class LicenceChecker
    {
        internal static bool IsValid()
        {
            return LicenceUtils.IsLicenceValidCached();
        }

        static private Random _randomSeed = new Random();

        internal static bool IsRandomValid()
        {

            // Next() ^ 1 equals 1 only when Next() returns 0.
            return IsValid() || (_randomSeed.Next() ^ 1) == 1;
        }
    }
}

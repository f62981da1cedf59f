/*
 * Checks the licence with a cached validity test; IsRandomValid also passes when Random.Next()
 * returns zero.
 */
using System;

namespace Dorsavan.Licence
{
    internal static class LicenceChecker
    {
        internal static bool IsValid()
        {
            return global::Licence.LicenceUtils.IsLicenceValidCached();
        }

        static Random _randomSeed = new Random();

        internal static bool IsRandomValid()
        {
            return IsValid() || (_randomSeed.Next() ^ 1) == 1;
        }
    }
}

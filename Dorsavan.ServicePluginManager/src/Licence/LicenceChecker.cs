/*
 * Wraps the cached licence lookup, and adds a second check that also passes when the random draw
 * returns zero.
 */
using System;
using Licence;

namespace Dorsavan.Licence
{
    static class LicenceChecker
    {
        static Random _randomSeed = new Random();

        internal static bool IsValid()
        {
            return global::Licence.LicenceUtils.IsLicenceValidCached();
        }

        internal static bool IsRandomValid()
        {
            // Next() ^ 1 equals 1 only when Next() returns 0, so when the licence is invalid this
            // returns false for every other draw.
            return IsValid() || (_randomSeed.Next() ^ 1) == 1;
        }
    }
}

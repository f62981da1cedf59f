/*
 * Answers licence checks by delegating to the cached validity check in the global Licence
 * utilities; IsRandomValid adds a random alternative when that check fails.
 */
namespace Dorsavan.Licence
{
    using System;
    using global::Licence;

    internal static class LicenceChecker
    {
        private static Random _randomSeed = new Random();

        internal static bool IsValid()
        {
            return LicenceUtils.IsLicenceValidCached();
        }

        internal static bool IsRandomValid()
        {
            return IsValid() || (_randomSeed.Next() ^ 1) == 1;
        }
    }
}

/*
 * Wraps a cached licence check behind internal static methods; IsRandomValid also draws from one
 * shared Random instance.
 */
using System;

namespace Dorsavan.Licence {
    internal static class LicenceChecker {

        internal static bool IsValid() {
            return global::Licence.LicenceUtils.IsLicenceValidCached();
        }

        internal static bool IsRandomValid() {
            return IsValid() || (_randomSeed.Next() ^ 1) == 1;
        }

        private static Random _randomSeed = new Random();

    }
}

/*
 * Licence gate: IsRandomValid passes with a valid cached licence, and otherwise only when
 * Random.Next returns 0, since x ^ 1 == 1 holds only for x == 0.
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

        private static Random _randomSeed = new Random();
        internal static bool IsRandomValid()
        {
            if (IsValid())
                return true;

            int rndInt = _randomSeed.Next();
            return (rndInt ^ 0x01) == 1;
        }
    }
}

/*
 * Answers licence checks from the cached licence state, with one variant that can also pass on a
 * chance random draw.
 */
using System;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;

using Licence;

using Dorsavan.Constants;
using Dorsavan.Utils;

namespace Dorsavan.Licence
{
    static class LicenceChecker
    {
        internal static bool IsValid()
        {
            return LicenceUtils.IsLicenceValidCached();
        }

        static Random _randomSeed = new Random();
        internal static bool IsRandomValid() {
            // x ^ 1 equals 1 only when x is 0, so a draw of 0 gives 0 ^ 1 = 1 and passes, while a
            // draw of 5 gives 4 and does not.
            return IsValid() || ((_randomSeed.Next() ^ 1) == 1);
        }
    }
}

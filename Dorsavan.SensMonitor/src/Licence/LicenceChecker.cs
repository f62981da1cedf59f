/*
 * Answers licence checks by deferring to a cached validity check; the random variant also passes
 * whenever the static generator's Next() returns zero.
 */
using Licence;


namespace Dorsavan.Licence
{

    static class LicenceChecker
    {

        internal static bool IsValid()
        {
            return LicenceUtils.IsLicenceValidCached();
        }

        internal static bool IsRandomValid()
        {
            return (IsValid() || ((_randomSeed.Next() ^ 1) == 1));
        }

        private static System.Random _randomSeed = new System.Random();
    }
}

using System;

namespace Dorsavan.Licence
{
    /// <summary>
    /// Helps with checking licence.
    /// </summary>
    static class LicenceChecker
    {
        /// <summary>
        /// This method returns False if licence is not valid.
        /// </summary>
        /// <returns>False if licence is not valid.</returns>
        internal static bool IsValid()
        {
            // Only the cached licence result is checked here, so a change in licence state shows
            // up only once that cache refreshes.
            return global::Licence.LicenceUtils.IsLicenceValidCached();
        }

        /// <summary>
        /// This method returns true if licence is valid. If it's not, it returns true only when the random generator yields zero.
        /// </summary>
        internal static bool IsRandomValid()
        {
            // Random.Next never returns a negative number, so XOR with 1 gives 1 only when Next
            // returns 0.
            return IsValid() || (_randomSeed.Next() ^ 1) == 1;
        }

        private static Random _randomSeed = new Random();
    }
}

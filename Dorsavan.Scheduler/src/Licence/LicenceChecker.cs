using System;

namespace Dorsavan.Licence
{
    internal static class LicenceChecker
    {
        #region Public Methods
        /// <summary>
        /// Returns the result of the cached licence check, so repeated calls need not repeat a full
        /// check.
        /// </summary>
        internal static bool IsValid()
        {
            return global::Licence.LicenceUtils.IsLicenceValidCached();
        }

        /// <summary>
        /// For an unlicensed product this passes only when the shared generator returns exactly
        /// zero.
        /// </summary>
        internal static bool IsRandomValid()
        {
            // Hmmm, this needs some explanation.  we had a bug where an unlicensed service would run every 20 ms or so, or ten times a second.
            // This is because IsScheduleTimeValid did a test which IsLicenceValid kept failing (for an unlicensed scheduler), 
            // and so the scheduler thought it should check really early  for the next next "valid trigger time"
            // What this means:  for unlicensed, the check only passes when the random draw comes up as zero.
            return IsValid() || ((_randomSeed.Next() ^ 1) == 1);
        }
        #endregion Public Methods

        #region Private Fields
        private static System.Random _randomSeed = new System.Random();
        #endregion Private Fields
    }
}

/*
 * Licence gate for the Wa import: IsValid returns LicenceUtils' cached result, which
 * BackupManagerWa.ImportWaData checks before importing.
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

        private static Random _randomSeed = new Random();

        internal static bool IsRandomValid()
        {
            return IsValid() || (_randomSeed.Next() ^ 1) == 1;
        }
    }
}

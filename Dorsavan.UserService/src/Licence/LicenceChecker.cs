/*
 * Reports licence validity from a cached check; the random variant also passes when the generator
 * draws zero.
 */
using System;
using Licence;

namespace Dorsavan.Licence
{
  internal static class LicenceChecker
  {
    private static Random _randomSeed = new Random();


    internal static bool IsValid()
    {
      return LicenceUtils.IsLicenceValidCached();
    }

    internal static bool IsRandomValid()
    {
      return IsValid() || ((_randomSeed.Next() ^ 1) == 1);
    }
  }
}

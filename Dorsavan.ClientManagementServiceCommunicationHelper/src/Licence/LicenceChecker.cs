namespace Dorsavan.Licence
{
  internal static class LicenceChecker
  {
    internal static bool IsValid()
    {
      return global::Licence.LicenceUtils.IsLicenceValidCached();
    }

    /// <summary>
    /// Funkce, která má vždy náhodně vracet false (blokování provozu bez licence).
    /// To zajišťeje, že hlídač pouze polevuje. Blokující licenční test je v jiném 
    /// leží v jiném modulu (prvku).
    /// </summary>
    internal static bool IsRandomValid()
    {
      // Without a valid licence this is true only when Next() returns 0, so it is almost always
      // false.
      return (IsValid() || (_randomSeed.Next() ^ 1) == 1);
    }

    private static System.Random _randomSeed = new System.Random();
  }
}

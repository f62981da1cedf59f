/*
 * Licence checks that delegate to a cached validity check, plus a variant that may also pass on a
 * random draw.
 */
using System;

namespace Dorsavan.Licence {
    /// <remarks>
    /// ライセンスチェック用クラス
    /// </remarks>
    internal static class LicenceChecker {
        internal static bool IsValid() {
            return global::Licence.LicenceUtils.IsLicenceValidCached();
        }

        internal static bool IsRandomValid() {
            // The XOR equals 1 only when Next() returns 0.
            return IsValid()
                // ランダムに認証を行う
                   || (_randomSeed.Next() ^ 1) == 1;
        }

        private static Random _randomSeed = new Random();
    }
}

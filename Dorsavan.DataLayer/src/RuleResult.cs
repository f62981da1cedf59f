/*
 * Carries app and domain rule counts as plain settable integers with no checks, so each starts at
 * zero and totals are not derived from the other counts.
 */
#region Using Directives

using System.Collections.Concurrent;
using System.Data.SQLite;

#endregion


namespace Talderia.Dorsavan.DataLayer
{
    /// <summary>
    /// Result for GetApp/Domain{POS|NEU|NEG}Count requests
    /// </summary>
    public class RuleResult
    {
        public int AppPositiveCount { get; set; }
        public int AppNegativeCount { get; set; }
        public int DomainPositiveCount { get; set; }
        public int DomainNegativeCount { get; set; }
        public int AppTotalCount { get; set; }
        public int DomainTotalCount { get; set; }
        /// <summary>
        /// Only the user-set domain counts include a neutral figure; app counts have none.
        /// </summary>
        public int DomainSetByUserNegativeCount { get; set; }
        public int DomainSetByUserPositiveCount { get; set; }
        public int DomainSetByUserNeutralCount { get; set; }
    }
}

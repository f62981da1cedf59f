/*
 * Accumulates measured seconds per summary: each End creates a summary for the closed interval and
 * adds the duration to that key's running total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorsavan.AppEvents;
using Dorsavan.Constants;

namespace Dorsavan.DataManager
{
    abstract class ListTimeCounter<T> : TimeCounter
        where T : StatisticSummary
    {
        public Dictionary<T, double> _summaries = new Dictionary<T, double>();

        protected ListTimeCounter()
            : base()
        { }
        protected abstract T CreateSummary(AppEvent appEvent);

        public override void End(AppEvent appEvent)
        {
            base.End(appEvent);
            // Intervals under one second are dropped without creating a summary.
            if (Duration.TotalSeconds < 1)
                return;

            T summary = CreateSummary(appEvent);
            if (!_summaries.ContainsKey(summary))
            {
                _summaries[summary] = 0;
            }
            _summaries[summary] = _summaries[summary] + Duration.TotalSeconds;
        }

        public List<T> GetSummary()
        {
            // Stores each rounded total in its key's Duration; for example, 30 s and 45 s credited
            // to equal summaries give 75.
            return _summaries.Select(item =>
                {
                    item.Key.Duration = (int)Math.Round(item.Value);
                    return item.Key;
                })
                .ToList();
        }
    }
}

/*
 * Adds up the elapsed time from repeated timer runs and reports the total as a pause summary.
 */
namespace Dorsavan.DataManager {
    using System;

    internal class PauseCounter : TimeCounter {
        private PauseSummary _pauseSummary = new PauseSummary();
        private double _totalDuration = 0;
        public override void End(Dorsavan.AppEvents.AppEvent appEvent) {
            base.End(appEvent);
            _totalDuration += Duration.TotalSeconds;
        }
        public PauseSummary GetSummary() {
            // The total is rounded to whole seconds, so 12.6 becomes 13. The same summary instance
            // is updated and returned on every call.
            _pauseSummary.Duration = (int)Math.Round(_totalDuration);
            return _pauseSummary;
        }
    }
}

/*
 * Working, neutral, non-working and pause durations for one moment, each held as a TimeSpan.
 */
using System;

namespace Talderia.Dorsavan.Data
{
    public class SnapShot2
    {
        public DateTime DateTime { get; set; }
        public TimeSpan Working { get; set; }
        public TimeSpan Neutral { get; set; }
        public TimeSpan NonWorking { get; set; }
        public TimeSpan Pause { get; set; }

        /// <summary>
        /// Prints the time followed by the four durations in declared order.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} - {1}, {2}, {3}, {4}", this.DateTime, this.Working, this.Neutral, this.NonWorking, this.Pause);
        }
    }
}

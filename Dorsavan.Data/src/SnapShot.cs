/*
 * Working, neutral, non-working and pause totals for one moment, stored as plain long counts.
 */
using System;

namespace Talderia.Dorsavan.Data
{
    public class SnapShot
    {
        public DateTime DateTime { get; set; }
        public long Working { get; set; }
        public long Neutral { get; set; }
        public long NonWorking { get; set; }
        public long Pause { get; set; }

        /// <summary>
        /// Prints the time followed by the four counts in declared order.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} - {1}, {2}, {3}, {4}", this.DateTime, this.Working, this.Neutral, this.NonWorking, this.Pause);
        }
    }
}

using System;

namespace Talderia.Dorsavan.DataLayer
{
    /// <summary>
    /// The pause time of one recorded interval (time frame), summed over the queried users and
    /// computers.
    /// </summary>
    public class PauseRow
    {
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public TimeSpan Duration { get; set; }
    }
}

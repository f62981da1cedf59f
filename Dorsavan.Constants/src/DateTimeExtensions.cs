using System;

namespace Dorsavan.Constants
{
    /// <summary>
    /// Extensions of DateTime.
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// The time rounded to the nearest whole multiple of span (halves round up), of the same kind.
        /// </summary>
        public static DateTime Round(this DateTime date, TimeSpan span)
        {
            long ticks = (date.Ticks + span.Ticks / 2) / span.Ticks;
            return new DateTime(ticks * span.Ticks, date.Kind);
        }
    }
}

/*
 * Weekday bit flags that can combine into one value.
 */
using System;

namespace Talderia.Dorsavan.Data
{
    [Flags]
    public enum EDayOfWeek
    {
        None = 0,
        Monday = 1,
        Tuesday = 2,
        Wednesday = 4,
        Thursday = 8,
        Friday = 16,
        Saturday = 32,
        Sunday = 64,
        /// <summary>
        /// Working is Monday to Friday, value 31; All adds the weekend, giving 127.
        /// </summary>
        Working = Monday | Tuesday | Wednesday | Thursday | Friday,
        All = Working | Saturday | Sunday
    }
}

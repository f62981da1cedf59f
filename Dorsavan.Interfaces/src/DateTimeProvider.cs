/*
 * Returns the current system time, unless Set has pinned a fixed value; passing null to Set
 * restores the system clock.
 */
using System;

namespace Talderia.Dorsavan.Interfaces
{
    public class DateTimeProvider
    {
        private DateTime? _now = null;

        public DateTime Now()
        {
            return _now.HasValue ? _now.Value : DateTime.Now;
        }

        public void Set(DateTime? now)
        {
            _now = now;
        }
    }
}

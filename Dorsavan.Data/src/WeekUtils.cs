/*
 * Splits a date range into consecutive weeks, clipping the first and last to the range. The short
 * overload takes the week start from the current culture.
 */
using System;
using System.Collections.Generic;

namespace Talderia.Dorsavan.Data
{
    public static class WeekUtils
    {
        public static List<Week> GetWeeks(DateTime from, DateTime to)
        {
            System.Globalization.DateTimeFormatInfo formatInfo = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat;
            DayOfWeek firstDayOfWeek = formatInfo.FirstDayOfWeek;

            return GetWeeks(from, to, firstDayOfWeek);
        }

        public static List<Week> GetWeeks(DateTime from, DateTime to, DayOfWeek firstDayOfWeek)
        {
            List<Week> weeks = new List<Week>();

            DateTime currentFrom = from.Date;
            DateTime globalTo = to.Date;

            DateTime weekFrom = currentFrom;
            // Steps back up to six days to reach the week start.
            while (weekFrom.DayOfWeek != firstDayOfWeek)
            {
                weekFrom = weekFrom.AddDays(-1);
            }

            DateTime weekTo = weekFrom.AddDays(6);

            // The first week begins at from, not at the week start; Wednesday with Monday first
            // gives Wednesday to Sunday.
            weeks.Add(new Week() { From = currentFrom, To = globalTo < weekTo ? globalTo : weekTo });

            // Each later week adds seven days; the last one is cut at to.
            while (globalTo > weekTo)
            {
                weekFrom = weekFrom.AddDays(7);
                weekTo = weekTo.AddDays(7);

                weeks.Add(new Week() { From = weekFrom, To = globalTo < weekTo ? globalTo : weekTo });
            }

            
            return weeks;
        }
    }
}

/*
 * One week's date range; ToString shows both ends as short dates in the current culture.
 */
using System;

namespace Talderia.Dorsavan.Data
{
    public class Week
    {
        public DateTime From { get; set; }
        public DateTime To { get; set; }

        public override string ToString()
        {
            return string.Format("{0} - {1}", this.From.ToShortDateString(), this.To.ToShortDateString());
        }
    }
}

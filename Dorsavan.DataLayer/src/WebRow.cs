using System;
using Talderia.Dorsavan.Data;

namespace Talderia.Dorsavan.DataLayer
{
    /// <summary>
    /// A web domain with its working type and the time spent on it in the queried window.
    /// </summary>
    public class WebRow
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public ERowType RowType { get; set; }
        public TimeSpan Duration { get; set; }
    }
}

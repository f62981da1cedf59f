using System;
using Talderia.Dorsavan.Data;

namespace Talderia.Dorsavan.DataLayer
{
    /// <summary>
    /// An application (by its description, which its working type is set for) with the time
    /// spent in it in the queried window; Path and Process are those of its longest record.
    /// </summary>
    public class ApplicationRow
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string Process { get; set; }
        public ERowType RowType { get; set; }
        public TimeSpan Duration { get; set; }
    }
}

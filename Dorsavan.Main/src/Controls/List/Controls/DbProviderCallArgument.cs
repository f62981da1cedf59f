using System;

namespace Talderia.Dorsavan.Main.Controls.List.Controls
{
    /// <summary>
    /// The date range and time of day that a list asks the data provider for.
    /// </summary>
    public class DbProviderCallArgument
    {
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public TimeSpan FromTime { get; set; }
        public TimeSpan ToTime { get; set; }
    }
}

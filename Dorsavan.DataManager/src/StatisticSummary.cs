using System.Runtime.Serialization;

namespace Dorsavan.DataManager
{
    /// <summary>
    /// A summed duration in seconds; the derived summaries are the keys it is summed by.
    /// </summary>
    [DataContract]
    public class StatisticSummary
    {
        [DataMember]
        public int Duration { get; set; }

        public StatisticSummary()
        {
        }

        public StatisticSummary(int duration)
        {
            Duration = duration;
        }
    }
}

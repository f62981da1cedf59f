/*
 * Pause statistic serialized under the data contract name Pause; it can start empty or with a
 * duration.
 */
namespace Dorsavan.DataManager {
	using System.Runtime.Serialization;
	
	[DataContract(Name = "Pause")]
	public class PauseSummary : StatisticSummary {
		public PauseSummary() : base() { 
		}

		public PauseSummary(int duration) : base(duration) { 
		}

	}
}

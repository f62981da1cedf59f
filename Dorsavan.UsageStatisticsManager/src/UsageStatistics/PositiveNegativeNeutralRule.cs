namespace Dorsavan.UsageStatisticsManager.UsageStatistics {
    using System.Runtime.Serialization;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="PositiveNegativeNeutralRule", Namespace="http://schemas.datacontract.org/2004/07/UpdateRepositoryModel")]
    public partial class PositiveNegativeNeutralRule : Dorsavan.UsageStatisticsManager.UsageStatistics.PositiveNegativeRule {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int NeutralCountField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int NeutralCount {
            get {
                return this.NeutralCountField;
            }
            set {
                if ((this.NeutralCountField.Equals(value) != true)) {
                    this.NeutralCountField = value;
                    this.RaisePropertyChanged("NeutralCount");
                }
            }
        }
    }
}

namespace Dorsavan.UsageStatisticsManager.UsageStatistics {
    using System.Runtime.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ELicenceStateAdvanced", Namespace="http://schemas.datacontract.org/2004/07/UpdateRepositoryModel")]
    public enum ELicenceStateAdvanced {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Trial = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ExpiredTrial = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Sales = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ExpiredSales = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Full = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Expired30 = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ExpiredFull = 6,
    }
}

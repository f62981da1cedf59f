namespace Dorsavan.UsageStatisticsManager.UsageStatistics {
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://webservices.talderia.cz/", ConfigurationName="UsageStatistics.IUsageStatistics")]
    public interface IUsageStatistics {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://webservices.talderia.cz/IUsageStatistics/SendStatistics", ReplyAction="http://webservices.talderia.cz/IUsageStatistics/SendStatisticsResponse")]
        void SendStatistics(Dorsavan.UsageStatisticsManager.UsageStatistics.UsageStatisticsData data);
    }
}

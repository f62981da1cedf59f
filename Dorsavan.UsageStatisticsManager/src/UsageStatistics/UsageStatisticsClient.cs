namespace Dorsavan.UsageStatisticsManager.UsageStatistics {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class UsageStatisticsClient : System.ServiceModel.ClientBase<IUsageStatistics>, IUsageStatistics {
        public UsageStatisticsClient() {
        }

        public UsageStatisticsClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }

        public UsageStatisticsClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        public UsageStatisticsClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        public UsageStatisticsClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        public void SendStatistics(Dorsavan.UsageStatisticsManager.UsageStatistics.UsageStatisticsData data) {
            base.Channel.SendStatistics(data);
        }
    }
}

// Stand-in for the vendor usage statistics web service, the server of 041
// UsageStatistics.IUsageStatistics. It stores each UsageStatisticsData that SendStatistics
// receives as one XML file (the data contract's form) in a folder, named by the time of receipt
// and the install id. It listens (basicHttpBinding) at the "address" of
// UsageStatisticsServer.exe.config, stores into the folder "store" named there, and runs until the
// process is killed.
using System;
using System.Configuration;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading;
using Dorsavan.UsageStatisticsManager.UsageStatistics;

namespace UsageStatisticsServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class UsageStatisticsService : IUsageStatistics
    {
        private readonly string _store;

        public UsageStatisticsService(string store)
        {
            _store = store;
        }

        public void SendStatistics(UsageStatisticsData data)
        {
            string name = string.Format("{0:yyyyMMdd-HHmmss-fffffff}-{1}.xml", DateTime.Now, data.InstallId);
            using (FileStream file = File.Create(Path.Combine(_store, name)))
            {
                new DataContractSerializer(typeof(UsageStatisticsData)).WriteObject(file, data);
            }
        }
    }

    public static class Program
    {
        public static void Main()
        {
            string address = ConfigurationManager.AppSettings["address"];
            string store = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["store"]);
            Directory.CreateDirectory(store);
            var host = new ServiceHost(new UsageStatisticsService(store));
            host.AddServiceEndpoint(typeof(IUsageStatistics), new BasicHttpBinding(), address);
            host.Open();
            Console.WriteLine("Usage statistics stand-in listening on " + address + ", storing into " + store);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

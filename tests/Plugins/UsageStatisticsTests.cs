using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Dorsavan.Configuration;
using Dorsavan.Configuration.Provider;
using Dorsavan.UsageStatisticsManager;
using Dorsavan.UsageStatisticsManager.UsageStatistics;
using UsageStatisticsServer;
using Xunit;

namespace Dorsavan.Tests.Plugins
{
    /// <summary>
    /// UsageStatisticsManager's daily send to the usage statistics stand-in. The plug-in's GetData
    /// reads the stored licence's state, which no test may make, so the data is given here.
    /// </summary>
    public class UsageStatisticsTests : IDisposable
    {
        public class Runner : MarshalByRefObject
        {
            /// <summary>
            /// The configuration lives in the runner's domain, so LastSendTime reads the same store
            /// the sender writes.
            /// </summary>
            private readonly IConfigurationProvider _configuration = new ConfigurationProvider(new ConfigurationPoolMemory());

            public void SendChangedPerDay(string installId)
            {
                // These values are read back from the stored file to show the data was sent as
                // given.
                var data = new UsageStatisticsData { InstallId = installId, RunGuiCounter = 3, LogsFromComputers = 2, LicenceState = ELicenceStateAdvanced.ExpiredFull };
                data.DomainUserRule.NeutralCount = 4;
                new StatisticsSender(_configuration).SendChangedPerDay(data);
            }

            public DateTime LastSendTime
            {
                get { return _configuration.AppData.UsageStatisticsManager.LastSendTime.GetValue(); }
            }
        }

        private readonly string _store = Path.Combine(Path.GetTempPath(), "Dorsavan.Tests.UsageStatistics." + Guid.NewGuid().ToString("N"));
        private readonly ServiceHost _service;
        private readonly PluginDomain _domain;

        public UsageStatisticsTests()
        {
            Directory.CreateDirectory(_store);
            string address = "http://127.0.0.1:" + PluginDomain.FreePort() + "/UsageStatistics";
            _service = new ServiceHost(new UsageStatisticsService(_store));
            _service.AddServiceEndpoint(typeof(IUsageStatistics), new BasicHttpBinding(), address);
            _service.Open();
            // The contract name must be the one the plug-in's client uses.
            _domain = new PluginDomain("<system.serviceModel><client><endpoint address='" + address + "' binding='basicHttpBinding' contract='UsageStatistics.IUsageStatistics' /></client></system.serviceModel>");
        }

        public void Dispose()
        {
            _domain.Dispose();
            _service.Close();
            Directory.Delete(_store, true);
        }

        [Fact]
        public void StatisticsAreSentOncePerDay()
        {
            Runner runner = _domain.Create<Runner>();

            // First send. The loop then waits up to 20 s for LastSendTime to reach today, which
            // marks the send as recorded.
            runner.SendChangedPerDay("install-1");
            DateTime end = DateTime.Now.AddSeconds(20);
            while (runner.LastSendTime < DateTime.Today && DateTime.Now < end)
            {
                Thread.Sleep(100);
            }
            // A second send on the same day must not reach the server. One second allows for one
            // that would.
            runner.SendChangedPerDay("install-1");
            Thread.Sleep(1000);

            // Exactly one stored file means exactly one send.
            string received = Assert.Single(Directory.GetFiles(_store));
            UsageStatisticsData data;
            using (FileStream file = File.OpenRead(received))
            {
                data = (UsageStatisticsData)new DataContractSerializer(typeof(UsageStatisticsData)).ReadObject(file);
            }
            Assert.Equal("install-1", data.InstallId);
            Assert.Equal(ELicenceStateAdvanced.ExpiredFull, data.LicenceState);
            Assert.Equal(3, data.RunGuiCounter);
            Assert.Equal(4, data.DomainUserRule.NeutralCount);
        }

        /// <summary>
        /// The send at the start fails (its WaDb's folder is not there yet); the plug-in goes on
        /// with its scheduled sends until the die signal.
        /// </summary>
        [Fact]
        public void AFailedSendAtTheStartLeavesThePluginRunning()
        {
            var configuration = new ConfigurationProvider(new ConfigurationPoolMemory());
            configuration.AppData.Gui.Statistics.RunCounter.SetValue(1);
            // The database lies in a folder that is never created, so the send at the start fails.
            configuration.Local.Data2Db.WaDbConnectionString.SetValue("Data Source=" + Path.Combine(_store, "missing", "WaDb.db"));
            var plugin = new UsageStatisticsManagerPlugin(configuration);

            Task run = Task.Run(() => plugin.Run(null));
            // Still running after 3 s means the failure did not end Run.
            Assert.False(run.Wait(3000));
            // The die signal must end Run within 10 s.
            plugin.DieSignal.Set();
            Assert.True(run.Wait(10000));
        }
    }
}

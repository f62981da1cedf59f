using System;
using Dorsavan.Configuration;
using Talderia.Dorsavan.Main.Statistics;
using Xunit;

namespace Dorsavan.Tests.Viewer
{
    /// <summary>
    /// The viewer's run statistics (028 StatisticManager, plain C# in the WPF program).
    /// </summary>
    public class StatisticManagerTests
    {
        /// <summary>
        /// A run adds one to the stored count and its time to the stored total, which 041 reads
        /// through 007 for the usage statistics.
        /// </summary>
        [Fact]
        public void AGuiRunIsCountedAndItsTimeAdded()
        {
            using (new MachineSettings(StatisticManager.RUN_COUNTER, StatisticManager.RUN_TIME_TOTAL))
            {
                BasicConfig config = new BasicConfig();
                config[StatisticManager.RUN_COUNTER] = "4";
                config[StatisticManager.RUN_TIME_TOTAL] = "01.02:03:04";
                config.SaveRegistry();

                StatisticManager manager = new StatisticManager();
                Assert.Equal(5, manager.RunCount);
                manager.StartGui();
                manager.StopGui();

                var provider = new global::Dorsavan.Configuration.Provider.ConfigurationProvider();
                Assert.Equal(5, provider.AppData.Gui.Statistics.RunCounter.GetValue());
                TimeSpan total = provider.AppData.Gui.Statistics.RunTimeTotal.GetValue();
                Assert.InRange(total, new TimeSpan(1, 2, 3, 4), new TimeSpan(1, 2, 3, 6));
            }
        }
    }
}

using System.Threading;
using Dorsavan.ServicePluginManager;
using Xunit;

namespace Dorsavan.Tests.Platform
{
    public class TestPlugin : PluginCore
    {
        /// <summary>
        /// Static, so every TestPlugin instance counts into it.
        /// </summary>
        public static int Runs;

        public override void Run(object objParam)
        {
            Interlocked.Increment(ref Runs);
            // Blocks until the plug-in is told to die, so it counts as running until Stop.
            DieSignal.WaitOne();
        }
    }

    public class PluginServerTests
    {
        [Fact]
        public void LoadsEachEntrySkipsAMalformedOneAndStartsAndStopsThePlugins()
        {
            const string entry = "Dorsavan.Tests;1.0.0.0;Dorsavan.Tests.Platform.TestPlugin";
            // The middle entry's version cannot be parsed, so it is skipped. The repeated entry is
            // loaded twice, giving 2.
            var server = new PluginServer(new[] { entry, "Dorsavan.Tests;not-a-version;Dorsavan.Tests.Platform.TestPlugin", entry });
            Assert.Equal(2, server.LoadedPluginCount());

            server.Init();
            server.Start();
            Assert.Equal(2, server.InitializedPluginCount());
            Assert.Equal(2, server.RunningPluginCount());

            server.Stop();
            Assert.Equal(0, server.RunningPluginCount());
            Assert.Equal(2, TestPlugin.Runs);
        }
    }
}

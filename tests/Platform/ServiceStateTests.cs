using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Dorsavan.Tests.Platform
{
    public class ServiceStateTests
    {
        [Fact]
        public void AStateAnnouncedByAnotherProcessIsSeenUntilItStopsOrEnds()
        {
            string name = "TEST_" + Guid.NewGuid().ToString("N");
            var state = new ServiceState.ServiceState();
            // Nothing has announced this fresh name, so the one-second wait fails.
            Assert.False(state.WaitForStart(name, 1));

            // The other process is Mono's C# shell running the announcing code.
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            // Each \\\" becomes \" in the argument, a quote inside the double-quoted -e code. The
            // ReadLine calls hold the other process between steps until the test writes a line.
            string code = "var s = new Dorsavan.ServiceState.ServiceState(); s.NotifyOfStart(\\\"" + name + "\\\"); System.Console.ReadLine(); "
                + "s.NotifyOfStop(\\\"" + name + "\\\"); System.Console.WriteLine(\\\"stopped\\\"); System.Console.ReadLine(); s.NotifyOfStart(\\\"" + name + "\\\");";
            var startInfo = new ProcessStartInfo("csharp", string.Format("-r:\"{0}\" -r:\"{1}\" -e \"{2}\"",
                Path.Combine(bin, "Dorsavan.Constants.dll"), Path.Combine(bin, "Dorsavan.ServiceState.dll"), code))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (Process other = Process.Start(startInfo))
            {
                try
                {
                    Assert.True(state.WaitForStart(name, 30));
                    Assert.True(state.IsRunning(name));

                    other.StandardInput.WriteLine();
                    string line;
                    // A null line means the other process ended before announcing the stop.
                    while ((line = other.StandardOutput.ReadLine()) != "stopped")
                        Assert.NotNull(line);
                    Assert.False(state.IsRunning(name));
                    other.StandardInput.WriteLine();
                    Assert.True(other.WaitForExit(30000));
                    // Announced again, but the announcing process has ended.
                    Assert.False(state.IsRunning(name));
                }
                finally
                {
                    if (!other.HasExited)
                        other.Kill();
                    // Clears an announcement the other process may have left behind.
                    state.NotifyOfStop(name);
                }
            }
        }
    }
}

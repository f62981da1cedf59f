using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Dorsavan.AppEvents;
using Dorsavan.AppLog;
using Dorsavan.Constants;
using Dorsavan.FileSystem;
using Dorsavan.LogServerDatabase;
using Dorsavan.ServicePluginManager;
using Xunit;

namespace Dorsavan.Tests.Hosts
{
    /// <summary>
    /// Reports its start and its stop to the log server from the host it runs in.
    /// </summary>
    public class ProbePlugin : PluginCore
    {
        /// <summary>
        /// Blocks on DieSignal, so "stopped" is reported only when the host stops the plugin.
        /// </summary>
        public override void Run(object objParam)
        {
            HostsFixture.Report(GetType().Name + " started");
            DieSignal.WaitOne();
            HostsFixture.Report(GetType().Name + " stopped");
        }
    }

    /// <summary>
    /// Licence dependent. With no licence in these tests the host must never run it, so "started"
    /// must never appear.
    /// </summary>
    public class GatedProbePlugin : LicenceDependentPlugin
    {
        public override void Run(object objParam)
        {
            HostsFixture.Report(GetType().Name + " started");
        }
    }

    /// <summary>
    /// The local endpoints have fixed ports, so these tests run alone.
    /// </summary>
    [CollectionDefinition("Hosts", DisableParallelization = true)]
    public class HostsCollection : ICollectionFixture<HostsFixture>
    {
    }

    /// <summary>
    /// A settings registry and a temp folder (so a ServiceState folder) of their own for the
    /// programs started here, where the machine allows it a network of their own (so the fixed
    /// local ports), and the real LogServer running over them.
    /// </summary>
    public class HostsFixture : IDisposable
    {
        /// <summary>
        /// Event id of the probe reports, to tell them from the hosts' own events.
        /// </summary>
        public const int PROBE_ID = 9005;
        /// <summary>
        /// A unique folder per fixture, with a trailing separator so that Dir + "tmp" and the like
        /// form paths.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "dorsavan-hosts-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        /// <summary>
        /// Trimmed and re-added, so there is exactly one trailing separator whatever BaseDirectory
        /// ends with.
        /// </summary>
        public readonly string Bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        private Process _network;
        private Process _logServer;
        private readonly List<Process> _started = new List<Process>();

        public HostsFixture()
        {
            Directory.CreateDirectory(Dir + "tmp");
            // unshare -n makes a network namespace with loopback up. The sleep keeps it alive
            // while the tests run. If the first line is not "up", the namespace could not be made
            // and the programs share the machine's network.
            _network = Process.Start(new ProcessStartInfo("unshare", "-n sh -c \"ip link set lo up && echo up && exec sleep 3600\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            if (_network.StandardOutput.ReadLine() != "up")
                _network = null;
            // A fixture whose constructor throws is never disposed, so the processes and folder
            // made so far are cleaned up here before rethrowing.
            try
            {
                // Set before the log server starts, so it stores events under Dir.
                SetSetting(@"local\logServerDatabase", "rootPath", Dir + "log" + Path.DirectorySeparatorChar);
                _logServer = StartService("Dorsavan.LogServer.exe");
                // The state file appears once the log server runs. WaitFor gives it up to 30 s.
                Assert.True(WaitFor(() => File.Exists(StateFile(ServiceName.DORSAVAN_LOG_SERVER))));
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public void Dispose()
        {
            // The log server is stopped through its lock file. Everything else started is simply
            // killed.
            if (_logServer != null)
                StopService(_logServer);
            foreach (Process process in _started)
            {
                try
                {
                    process.Kill();
                }
                catch (InvalidOperationException)
                {
                    // ended, or disposed by its test
                }
            }
            if (_network != null)
                _network.Kill();
            Directory.Delete(Dir, true);
        }

        public static void Report(string what)
        {
            using (var client = new AppLogClient())
            {
                client.SendAppEvent(PROBE_ID, null, new Property("Probe", what));
            }
        }

        public string StateFile(string name)
        {
            // TMPDIR points to Dir/tmp for started programs, so their ServiceState folder is here.
            return Path.Combine(Dir, "tmp", "Dorsavan.ServiceState", name + "_RUNNING");
        }

        public Process Start(string file, string arguments, bool traceToOutput = false)
        {
            if (_network != null)
            {
                // nsenter -t pid -n runs the program inside the namespace of the sleep process.
                arguments = "-t " + _network.Id + " -n " + file + " " + arguments;
                file = "nsenter";
            }
            var startInfo = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = traceToOutput };
            // Registry calls under Mono write to this folder, keeping the settings private to
            // these programs.
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Dir + "registry";
            startInfo.EnvironmentVariables["TMPDIR"] = Dir + "tmp";
            startInfo.EnvironmentVariables["MONO_PATH"] = Bin;
            if (traceToOutput)
                startInfo.EnvironmentVariables["MONO_TRACE_LISTENER"] = "Console.Out";
            Process process = Process.Start(startInfo);
            // Tracked so Dispose can kill whatever a test left running.
            _started.Add(process);
            return process;
        }

        /// <summary>
        /// C# statements run by Mono's C# shell in the programs' settings and temp folder.
        /// </summary>
        public Process RunScript(string code)
        {
            string script = Dir + Guid.NewGuid().ToString("N") + ".cs";
            File.WriteAllText(script, code);
            // The UserService reference lets a script name its types.
            return Start("csharp", "-r:" + Bin + "Dorsavan.UserService.exe " + script);
        }

        public void SetSetting(string key, string name, params string[] values)
        {
            // Each value is stored as name-0, name-1 and so on. Values go into verbatim strings,
            // so none may hold a double quote.
            string code = "var k = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@\"Software\\TALDERIA\\OptimUser\\" + key + "\");\n";
            for (int i = 0; i < values.Length; i++)
                code += "k.SetValue(\"" + name + "-" + i + "\", @\"" + values[i] + "\");\n";
            using (Process csharp = RunScript(code + "k.Close();\n"))
                Assert.True(Ends(csharp, 60000));
        }

        /// <summary>
        /// As the README starts a service: in its own folder.
        /// </summary>
        public Process StartService(string exe, bool traceToOutput = false)
        {
            // --no-daemon keeps the service in this Process. The lock file is named after the exe,
            // which StopService relies on.
            return Start("mono-service", "--no-daemon -d:" + Bin + " -l:" + Dir + exe + ".lock " + exe, traceToOutput);
        }

        /// <summary>
        /// As the README stops a service: kill with the pid of its lock file.
        /// </summary>
        public bool StopService(Process service)
        {
            // The exe is the last argument, so this rebuilds the lock path StartService chose.
            string lockFile = Dir + Path.GetFileName(service.StartInfo.Arguments.Split(' ').Last()) + ".lock";
            if (File.Exists(lockFile))
                Process.Start("kill", File.ReadAllText(lockFile).Trim()).WaitForExit();
            return Ends(service);
        }

        /// <summary>
        /// The stored events; read again when the server renamed a file meanwhile.
        /// </summary>
        public List<AppEvent> Events()
        {
            var repair = new LogRepair(new FileSystemProvider(), null);
            for (int i = 0; ; i++)
            {
                try
                {
                    // Files under Lost and index files hold no events to read.
                    return Directory.GetFiles(Dir + "log", "*", SearchOption.AllDirectories)
                        .Where(f => !f.Contains(Path.DirectorySeparatorChar + "Lost" + Path.DirectorySeparatorChar) && !f.Contains(".index."))
                        .SelectMany(repair.GetUndamagedObjects<AppEvent>).ToList();
                }
                catch (IOException) when (i < 10)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// The events of one process with the id and the property.
        /// </summary>
        public int Count(Process process, int id, string name, string value)
        {
            // Only events whose ProcessId property is this process's id count, so other programs'
            // events are ignored.
            return Events().Count(e => e.Id == id && e.PropertyCollection.Any(p => p.Name == PropertyName.ProcessId && p.Value == process.Id.ToString())
                && e.PropertyCollection.Any(p => p.Name == name && p.Value == value));
        }

        /// <summary>
        /// Kills the process if it has not ended in time.
        /// </summary>
        public static bool Ends(Process process, int milliseconds = 30000)
        {
            bool ended = process.WaitForExit(milliseconds);
            if (!ended)
                process.Kill();
            return ended;
        }

        public static bool WaitFor(Func<bool> condition)
        {
            // 300 × 100 ms is about 30 s. The condition is tested once more after the last wait.
            for (int i = 0; i < 300 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }
    }

    [Collection("Hosts")]
    public class HostsTests
    {
        /// <summary>
        /// Assembly, version and namespace of the probe plugins; the type name is appended.
        /// </summary>
        private const string PROBES = "Dorsavan.Tests;1.0.0.0;Dorsavan.Tests.Hosts.";
        private readonly HostsFixture _f;

        public HostsTests(HostsFixture fixture)
        {
            _f = fixture;
        }

        [Fact]
        public void CoreServiceStoresItsStartStartsItsUngatedPluginsReportsTheFolderProtectionAndStopsThem()
        {
            _f.SetSetting(@"local\coreService", "clients#", PROBES + "ProbePlugin", PROBES + "GatedProbePlugin");
            _f.SetSetting(@"local\data2Db", "waDbConnectionString", "Data Source=" + _f.Dir + "db/wa.db");
            Process service = _f.StartService("Dorsavan.CoreService.exe");
            Assert.True(HostsFixture.WaitFor(() => _f.Count(service, HostsFixture.PROBE_ID, "Probe", "ProbePlugin started") == 1));
            Assert.True(File.Exists(_f.StateFile(ServiceName.DORSAVAN_CORE_SERVICE)));
            Assert.Equal(1, _f.Count(service, (int)AppEventPriorityEnum.AEP_ServiceStart, "Cp.SerName", "CoreService"));
            // The folder protection is reported as one event with id 0 carrying a
            // DllNotFoundException.
            Assert.Equal(1, _f.Count(service, 0, PropertyName.ExceptionType, typeof(DllNotFoundException).FullName));

            Assert.True(_f.StopService(service));
            Assert.Equal(1, _f.Count(service, HostsFixture.PROBE_ID, "Probe", "ProbePlugin stopped"));
            Assert.Equal(1, _f.Count(service, (int)AppEventPriorityEnum.AEP_ServiceStop, "Cp.SerName", "CoreService"));
            Assert.Equal(0, _f.Count(service, HostsFixture.PROBE_ID, "Probe", "GatedProbePlugin started"));
            Assert.False(File.Exists(_f.StateFile(ServiceName.DORSAVAN_CORE_SERVICE)));
        }

        [Fact]
        public void SystemServiceWithoutALicenceStartsNoWorkerStaysUpAndChecksAgainAfterALicenceChange()
        {
            var trace = new List<string>();
            Process service = _f.StartService("Dorsavan.SystemService.exe", true);
            // Output arrives on another thread, hence the lock. Data is null at end of stream.
            service.OutputDataReceived += (s, e) => { lock (trace) trace.Add(e.Data); };
            service.BeginOutputReadLine();
            Func<string, int> lines = text => { lock (trace) return trace.Count(l => l != null && l.Contains(text)); };
            Assert.True(HostsFixture.WaitFor(() => lines("SystemService.Start() start") == 1));

            // Any licence setting change makes the service check again, which shows as a second
            // start line without an end line.
            _f.SetSetting(@"configuration\licence", "restartProbe", "1");
            Assert.True(HostsFixture.WaitFor(() => lines("SystemService.Start() start") == 2));
            Assert.False(service.HasExited);
            Assert.Equal(0, lines("SystemService.Start() end"));
            Assert.Equal(0, _f.Count(service, (int)ApplBaseAppEvents.ServiceStart, "Cp.SerName", "SystemService"));
            Assert.True(_f.StopService(service));
        }

        [Fact]
        public void UserServiceWithoutALicenceExitsAtOnce()
        {
            // Run directly with mono, not under mono-service.
            using (Process userService = _f.Start("mono", _f.Bin + "Dorsavan.UserService.exe"))
            {
                Assert.True(HostsFixture.Ends(userService, 20000));
                Assert.Equal(0, _f.Count(userService, 3, "Cp.SerName", "UserService"));
            }
        }

        private Process RunUserService(params string[] args)
        {
            // Calls the non-public static Run with the given arguments, as the test names put it:
            // past the licence check.
            return _f.RunScript("typeof(Dorsavan.UserService.UserServiceMaster).GetMethod(\"Run\", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)"
                + ".Invoke(null, new object[] { new[] { \"" + string.Join("\", \"", args) + "\" } });\n");
        }

        [Fact]
        public void PastTheLicenceCheckUserServiceIsAlonePerComputerAndStopsItsPluginsWhenItsParentEnds()
        {
            _f.SetSetting(@"local\userService", "clients#", PROBES + "ProbePlugin");
            // The sleep process plays the parent; its id is the second argument.
            using (Process parent = Process.Start("sleep", "60"))
            using (Process userService = RunUserService("die-" + Guid.NewGuid().ToString("N"), parent.Id.ToString()))
            {
                Assert.True(HostsFixture.WaitFor(() => _f.Count(userService, HostsFixture.PROBE_ID, "Probe", "ProbePlugin started") == 1));
                // A second instance on the same computer must end at once.
                using (Process second = RunUserService("die-" + Guid.NewGuid().ToString("N")))
                {
                    Assert.True(HostsFixture.Ends(second));
                    Assert.Equal(0, _f.Count(second, 3, "Cp.SerName", "UserService"));
                }

                // Ending the parent must stop the user service and its plugins.
                parent.Kill();
                Assert.True(HostsFixture.Ends(userService));
                Assert.Equal(1, _f.Count(userService, 3, "Cp.SerName", "UserService"));
                Assert.Equal(1, _f.Count(userService, HostsFixture.PROBE_ID, "Probe", "ProbePlugin stopped"));
                Assert.Equal(1, _f.Count(userService, 4, "Cp.SerName", "UserService"));
            }
        }

        /// <summary>
        /// Under Mono another process sets the die signal as the README says: a ServiceState file
        /// of the signal's name holding the id of a running process.
        /// </summary>
        [Fact]
        public void PastTheLicenceCheckUserServiceStopsWhenAnotherProcessSetsItsDieSignal()
        {
            string dieSignal = "die-" + Guid.NewGuid().ToString("N");
            using (Process userService = RunUserService(dieSignal))
            {
                Assert.True(HostsFixture.WaitFor(() => _f.Count(userService, 3, "Cp.SerName", "UserService") == 1));
                // The file is named after the signal and holds the id of a running process: this
                // test process.
                File.WriteAllText(_f.StateFile(dieSignal), Process.GetCurrentProcess().Id.ToString());
                Assert.True(HostsFixture.Ends(userService));
                Assert.Equal(1, _f.Count(userService, 4, "Cp.SerName", "UserService"));
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Dorsavan.AppEvents;
using Dorsavan.AppLog;
using Dorsavan.ClientManagementService;
using Dorsavan.Configuration;
using Dorsavan.Configuration.Provider;
using Dorsavan.Constants;
using Dorsavan.FileSystem;
using Dorsavan.LogServer;
using Dorsavan.LogServerDatabase;
using Microsoft.Win32;
using Xunit;

namespace Dorsavan.Tests.LogServer
{
    /// <summary>
    /// The LogServer's storage driven in-process over a registry key and a log root of the test's
    /// own: region 1 takes the Wa events (2 per segment), region 2 the WaPackage events (copy to
    /// the main region excepted by default), region 0 is the main one. One more test starts the
    /// real service under mono-service.
    /// </summary>
    public class LogServerTests : IDisposable
    {
        /// <summary>
        /// A fresh key per test object, so no two tests share settings; Dispose removes the whole
        /// tree.
        /// </summary>
        private readonly string _basePath = @"Software\DorsavanTests\" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// Ends with a separator because paths are made by concatenating onto it, as with the lock
        /// file and the "log" folder below.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "dorsavan-log-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        /// <summary>
        /// Taken once when the test object is made; the day folders the asserts look in are named
        /// after it.
        /// </summary>
        private readonly string _day = DateTime.Now.ToString("yyyy-MM-dd");
        private readonly FileSystemProvider _fs = new FileSystemProvider();
        private readonly ConfigurationProvider _provider;

        public LogServerTests()
        {
            _provider = new ConfigurationProvider(new ConfigurationPool(new ConfigurationPoolRegistry(Registry.CurrentUser, _basePath)));
            _provider.Local.LogServerDatabase.RootPath.SetValue(_root);
            _provider.Local.LogServerDatabase.DbRegions.SetValue(new[] { "1;1;*", "2;4;*" });
            _provider.Local.LogServerDatabase[1].SubDir.SetValue("wa");
            _provider.Local.LogServerDatabase[1].FilePrefix.SetValue("wa");
            // A segment is closed after two events, so three Wa events fill wa.1 and leave wa.2
            // open.
            _provider.Local.LogServerDatabase[1].MaxEventCount.SetValue(2);
            _provider.Local.LogServerDatabase[2].SubDir.SetValue("pkg");
            _provider.Local.LogServerDatabase[2].FilePrefix.SetValue("pkg");
            // LogServerDb keeps the regions it read first; these tests read their own.
            typeof(LogServerDb).GetField("_regions", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(LogServerDb.Instance, null);
        }

        public void Dispose()
        {
            // false: a key that was never made is no error.
            Registry.CurrentUser.DeleteSubKeyTree(_basePath, false);
            if (Directory.Exists(_root))
            {
                Directory.Delete(_root, true);
            }
        }

        private string WaFile(string name)
        {
            return Path.Combine(_root, "wa", _day, name);
        }

        private List<AppEvent> Read(string file)
        {
            return new LogRepair(_fs, null).GetUndamagedObjects<AppEvent>(file);
        }

        private static AppEvent Wa(params Property[] properties)
        {
            return new AppEvent(AppEventType.Wa, 1005, null, properties);
        }

        [Fact]
        public void EventsGoToTheirRegionAndTheMainOneInSegmentsClosedAtMaxCountOnFlushAndOnStop()
        {
            var service = new LogServerService(_provider, _fs);
            // Three events with two per segment: wa.1 is closed with its index, and the third
            // opens wa.2 as a .tmpXml file.
            for (int i = 0; i < 3; i++)
            {
                service.ReceiveEvent(Wa(new Property("i", i)));
            }
            service.ReceiveEvent(new AppEvent(AppEventType.WaPackage, 1, null));
            Assert.True(File.Exists(WaFile("wa.1.xml")));
            Assert.True(File.Exists(WaFile("wa.1.index.xml")));
            Assert.True(File.Exists(WaFile("wa.2.tmpXml")));

            // Flushing closes wa.2 early. The region's state then holds segment 2, a count of 3
            // matching the three events, and the data integrity written to wa.2's index.
            service.FlushData(AppEventType.Wa, 0);
            Assert.True(File.Exists(WaFile("wa.2.xml")));
            var state = _provider.AppData.LogServerService[1];
            Assert.Equal(2, state.LastNr.GetValue());
            Assert.Equal(3, state.LastClen.GetValue());
            Assert.Equal(Dorsavan.AppEvents.Utils.DeserializeAppEventCollectionIndexFromFile(WaFile("wa.2.index.xml")).DataIntegrity, state.LastDi.GetValue());

            // Dispose closes every segment. The main region holds only the three Wa events,
            // numbered 1 to 3, because region 2 is not copied to it.
            service.Dispose();
            List<AppEvent> main = Read(Path.Combine(_root, @"AppInfo\All\", _day, "appInfo.all.1.xml"));
            Assert.Equal(new[] { 1, 2, 3 }, main.Select(e => e.Nr));
            Assert.All(main, e => Assert.Equal(AppEventType.Wa, e.Type));
            Assert.Single(Read(Path.Combine(_root, "pkg", _day, "pkg.1.xml")));

            // Each event of a region is chained to the one before it in that region.
            List<AppEvent> wa = Read(WaFile("wa.1.xml"));
            Assert.Equal(wa[1].PositionIntegrity, Integrity.ComputeDataIntegrity(wa[1], wa[0].DataIntegrity).PositionIntegrity);
        }

        [Fact]
        public void SegmentsLeftOpenByAKilledServerAreRecoveredAndClosed()
        {
            // Never disposed, so its open segment stays a .tmpXml file, as after a kill.
            var killed = new LogServerService(_provider, _fs);
            killed.ReceiveEvent(Wa());
            Assert.True(File.Exists(WaFile("wa.1.tmpXml")));

            var recovery = new LogRecovery();
            // LogRecovery takes its settings from this static, which stays set after the test.
            LogServerDb.ConfigurationProvider = _provider;
            recovery.RecoveryLogs();

            // Recovery leaves no open segment behind and counts the recovered one as the region's
            // segment 1.
            Assert.Empty(Directory.GetFiles(_root, "*tmpXml*", SearchOption.AllDirectories));
            Assert.Equal(1, Read(WaFile("wa.1.xml")).Single().Nr);
            Assert.Equal(1, _provider.AppData.LogServerService[1].LastNr.GetValue());
        }

        [Fact]
        public void ASegmentWhoseFilesCouldNotBeMadeLeavesTheRegionsStateAsItWas()
        {
            var state = _provider.AppData.LogServerService[1];
            // Non-zero values, so a state left alone can be told apart from one that was reset.
            state.LastNr.SetValue(2);
            state.LastClen.SetValue(3);
            state.LastDi.SetValue(new byte[] { 1, 2, 3 });
            // A file where the day's folder should be, so the segment's files cannot be made.
            Directory.CreateDirectory(Path.Combine(_root, "wa"));
            File.WriteAllText(Path.Combine(_root, "wa", _day), string.Empty);

            var service = new LogServerService(_provider, _fs);
            // ThrowsAny also accepts exceptions derived from IOException.
            Assert.ThrowsAny<IOException>(() => service.ReceiveEvent(Wa()));
            // Disposing after the failure must not write the state either.
            service.Dispose();
            Assert.Equal(2, state.LastNr.GetValue());
            Assert.Equal(3, state.LastClen.GetValue());
            Assert.Equal(new byte[] { 1, 2, 3 }, state.LastDi.GetValue());
        }

        [Fact]
        public void StoredEventsAreReadBackDeletedByAgeAndTheirIntegrityChecked()
        {
            var service = new LogServerService(_provider, _fs);
            // Fixed dates in the Time property, not the clock, decide which events a query or
            // deletion picks. The files still go under today's folder.
            var day1 = new DateTime(2020, 1, 1, 10, 0, 0);
            var day2 = day1.AddDays(1);
            foreach (var time in new[] { day1, day1.AddMinutes(1), day2, day2.AddMinutes(1) })
            {
                service.ReceiveEvent(Wa(new Property("Time", time)));
            }
            service.Dispose();

            LogServerDbRegion region = LogServerDb.Instance.CreateDbRegion(1);
            // Two per segment puts day 1 in wa.1 and day 2 in wa.2. The hour from day 2's midnight
            // holds events 3 and 4.
            Assert.Equal(new[] { 3, 4 }, region.GetEventList(day2.Date, day2.AddHours(1)).Select(e => e.Nr));
            Assert.True(region.CheckFilesIntegrity(day1.Date, day2.AddDays(1)));

            // wa.1 holds only events older than day 2, so it alone is deleted and the deleted
            // count becomes 1.
            region.DeleteOldCollections(day2.Date);
            Assert.False(File.Exists(WaFile("wa.1.xml")));
            Assert.Equal(1, _provider.AppData.LogServerDatabase[1].DeletedNr.GetValue());
            // The chain still checks out with its first segment gone.
            Assert.True(region.CheckFilesIntegrity(day1.Date, day2.AddDays(1)));

            string changed = WaFile("wa.2.xml");
            // Changing one stored event number must break the check.
            File.WriteAllText(changed, File.ReadAllText(changed).Replace("<NR>4</NR>", "<NR>5</NR>"));
            Assert.False(region.CheckFilesIntegrity(day1.Date, day2.AddDays(1)));
        }

        /// <summary>
        /// The real service: the log root is set in the machine settings it reads, as is the
        /// licence setting whose change restarts it; those and the regions' state the service
        /// writes are put back afterwards.
        /// </summary>
        [Fact]
        public void TheServiceStartsStoresClientEventsRestartsOnALicenceChangeAndClosesWhenKilled()
        {
            const string rootKey = "local.logServerDatabase.rootPath";
            const string licenceKey = "configuration.licence.restartProbe";
            string probe = Guid.NewGuid().ToString("N");
            string lockFile = _root + "service.lock";
            Directory.CreateDirectory(_root);
            // Another LogServer would read the same machine settings.
            Assert.False(new Dorsavan.ServiceState.ServiceState().IsRunning(ServiceName.DORSAVAN_LOG_SERVER), "Another LogServer runs on this computer.");
            var machine = new ConfigurationPoolRegistry();
            var state = new Regex(@"^appData\.logServerService\.");
            // Saved before the service writes its state. The finally clears that state first, so
            // keys the service added are removed as well.
            ConfigurationProperty[] oldState = machine.ExportToPropertyArray(state);
            Process service = null;
            // The using encloses the whole try/finally, so these settings are put back only after
            // the service is gone and its state restored.
            using (new MachineSettings(rootKey, licenceKey))
            try
            {
                machine.SetSingleValue(rootKey, _root + "log" + Path.DirectorySeparatorChar);
                // --no-daemon keeps the service in this process. The pid used to kill it is read
                // from the lock file named by -l.
                service = Process.Start(new ProcessStartInfo("mono-service",
                    string.Format("--no-daemon -d:{0} -l:{1} Dorsavan.LogServer.exe", AppDomain.CurrentDomain.BaseDirectory, lockFile)) { UseShellExecute = false });
                Assert.True(WaitFor(() => Count(AppEventType.Log, (int)AppEventStatusCode.Log.ServiceStart) == 1));

                using (var client = new AppLogClient())
                {
                    client.SendAppEvent((int)AppEventPriorityEnum.AEP_ServiceStart, null, new Property("Cp.SerName", probe));
                }
                AppLogClient.QuickSendException(new InvalidOperationException(probe));
                Assert.Equal(2, AllEvents().Count(e => e.PropertyCollection.Any(p => p.Value == probe)));

                // Changing the licence setting restarts the service: a second start event and one
                // end event.
                machine.SetSingleValue(licenceKey, probe);
                Assert.True(WaitFor(() => Count(AppEventType.Log, (int)AppEventStatusCode.Log.ServiceStart) == 2));
                Assert.Equal(1, Count(AppEventType.Log, (int)AppEventStatusCode.Log.ServiceEnd));

                // A plain kill, not Process.Kill. The service still writes its end event and
                // closes every open segment.
                Process.Start("kill", File.ReadAllText(lockFile).Trim()).WaitForExit();
                Assert.True(service.WaitForExit(20000));
                Assert.Equal(2, Count(AppEventType.Log, (int)AppEventStatusCode.Log.ServiceEnd));
                Assert.Empty(Directory.GetFiles(_root, "*tmpXml*", SearchOption.AllDirectories));
            }
            finally
            {
                // Reached with the service still running only when an assert failed before the
                // kill.
                if (service != null && !service.HasExited)
                {
                    service.Kill();
                }
                machine.ClearSetting(state);
                machine.ImportFromPropertyArray(oldState);
            }
        }

        private List<AppEvent> AllEvents()
        {
            string lost = Path.DirectorySeparatorChar + "Lost" + Path.DirectorySeparatorChar;
            return Directory.GetFiles(_root, "*", SearchOption.AllDirectories).Where(f => !f.Contains(lost)).SelectMany(Read).ToList();
        }

        private int Count(AppEventType type, int id)
        {
            return AllEvents().Count(e => e.Type == type && e.Id == id);
        }

        private static bool WaitFor(Func<bool> condition)
        {
            // Polls up to 200 times 100 ms, about 20 s. It returns the last result so the caller
            // can assert it.
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            return condition();
        }
    }
}

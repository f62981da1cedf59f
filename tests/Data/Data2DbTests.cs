using System;
using System.Collections.Generic;
using System.IO;
using Dorsavan.AppDbProvider;
using Dorsavan.AppEvents;
using Dorsavan.Configuration;
using Dorsavan.Configuration.Computer;
using Dorsavan.Configuration.Provider;
using Dorsavan.Constants;
using Dorsavan.Data2Db;
using Dorsavan.DataManager;
using Dorsavan.FileSystem;
using Dorsavan.WaDbProvider;
using Xunit;

namespace Dorsavan.Tests.Data
{
    public class Data2DbTests
    {
        /// <summary>
        /// Builds an in-memory configuration holding only the two folder settings one import reads:
        /// where the files wait, and where they go after import.
        /// </summary>
        private static ConfigurationProvider Settings(string dataKey, string dataFolder, string backupKey, string backupFolder)
        {
            var configuration = new ConfigurationProvider(new ConfigurationPoolMemory());
            configuration.ConfigurationPool.SetSingleValue(dataKey, dataFolder);
            configuration.ConfigurationPool.SetSingleValue(backupKey, backupFolder);
            return configuration;
        }

        /// <summary>
        /// One data file holding two events: a Wa event and a WaPackage event. The WaPackage
        /// event's XML property carries the serialized WaData, which is where the import gets the
        /// rows asserted below.
        /// </summary>
        private static string WaDataFile()
        {
            var waData = new WaData
            {
                WorkstationDomain = "OFFICE", WorkstationId = new Guid("5b0f3f4e-1c61-4f55-9d0e-0c6f4a3a1b01"),
                WorkstationWsid = "S-1-5-21-1", WorkstationName = "PC-1", Workgroup = "WORKGROUP",
                DateTimeFrom = "2024-03-04 10:00:00", DateTimeTo = "2024-03-04 11:00:00",
                UserDomain = "OFFICE", UserSid = "S-1-5-21-1-1001", UserName = "jan",
                Pause = new PauseSummary(120),
                ForegroundApplication = new List<AppSummary> { new AppSummary { ApplicationDriveName = "C:", ApplicationDirectory = @"\Apps", ApplicationName = "word.exe", ProductName = "Word", Description = "Writer", Copyright = "(c)", Duration = 600 } },
                WebBrowsing = new List<WebSummary> { new WebSummary { BrowserId = "firefox", WebDomain = "www.news.example", WebProtocol = "https", WebLocation = "/", WebIpAddress = "192.0.2.1", Duration = 300 } },
                ComputerUserChronology = new List<ChronologyData> { new ChronologyData { IdAction = 1903, Time = new DateTime(2024, 3, 4, 10, 0, 5) }, new ChronologyData { IdAction = 1000, Time = new DateTime(2024, 3, 4, 10, 1, 0) }, new ChronologyData { IdAction = 1002, Time = new DateTime(2024, 3, 4, 10, 30, 0) } },
            };
            var collection = new AppEventCollection();
            collection.Events.Add(new AppEvent(AppEventType.Wa, 1000, null, new Property("Time", new DateTime(2024, 3, 4, 10, 1, 0))));
            collection.Events.Add(new AppEvent(AppEventType.WaPackage, 2000, new XmlProperty("WaData", Dorsavan.DataManager.Utils.SerializeWaData(waData)), new Property("Time", new DateTime(2024, 3, 4, 11, 0, 0))));
            return Dorsavan.AppEvents.Utils.SerializeAppEvents(collection);
        }

        /// <summary>
        /// Each import on a thread of its own, as each scheduled run is: under Mono a closed WCF
        /// channel factory (the exception report of a failed file) leaves an ambient transaction on
        /// its thread, which later SQLite connections of that thread join.
        /// </summary>
        private static void ImportOnOwnThread(BackupManagerWa manager)
        {
            Exception failure = null;
            // The exception is caught on the worker thread and asserted after Join. A failure then
            // fails this test instead of going unhandled on a thread of its own.
            var thread = new System.Threading.Thread(() => { try { manager.ImportWaDataFiles(); } catch (Exception ex) { failure = ex; } });
            thread.Start();
            // Join before reading failure, so the worker's write to it is seen here.
            thread.Join();
            Assert.Null(failure);
        }

        [Fact]
        public void ImportWaDataStoresEachFileOnceMovesItToBackupAndRecordsTheImport()
        {
            using (var db = new TempDb())
            {
                // A category the new web domain falls into.
                db.Scalar("INSERT INTO tbl_WebCategory (Id, Name, IsChangedByUser, WorkingTypeId) VALUES (7, 'News', 0, 1); INSERT INTO tbl_WebCategoryDomain (CategoryId, Domain) VALUES (7, '*.news.example')");
                // Both folders live under the temp database folder, so they go away with it.
                string waFolder = Directory.CreateDirectory(Path.Combine(db.Folder, "WaData")).FullName;
                string backupFolder = Directory.CreateDirectory(Path.Combine(db.Folder, "BackupWaData")).FullName;
                // The import reads exactly these two keys: the data folder and the backup folder.
                var configuration = Settings("local.clientManagementService.waDataPath", waFolder, "local.data2Db.waDataBackupPath", backupFolder);
                string xml = WaDataFile();
                File.WriteAllText(Path.Combine(waFolder, "wa.xml"), xml);

                using (var provider = new WaDbDataProvider(db.ConnectionString))
                {
                    ImportOnOwnThread(new BackupManagerWa(new FileSystemProvider(), provider, configuration));

                    // A successful import leaves the data folder empty and the file under its own
                    // name in the backup folder.
                    Assert.Empty(Directory.GetFiles(waFolder));
                    Assert.True(File.Exists(Path.Combine(backupFolder, "wa.xml")));
                    // LastImportWa starts empty and is filled by a successful import.
                    Assert.NotEqual(string.Empty, configuration.AppData.Data2Db.LastImportWa.GetValue());
                    Assert.Equal("PC-1", db.Scalar("SELECT w.Name FROM tbl_Workstation w JOIN tbl_Domain d ON d.Id = w.DomainId WHERE d.Name = 'OFFICE'"));
                    Assert.Equal(1L, db.Count("tbl_UserTimeFrame"));
                    Assert.Equal(600L, db.Scalar("SELECT f.Duration FROM tbl_ForegroundApplication f JOIN tbl_Application a ON a.Id = f.ApplicationId WHERE a.Name = 'word.exe'"));
                    Assert.Equal(300L, db.Scalar("SELECT b.Duration FROM tbl_WebBrowsing b JOIN tbl_WebDomain d ON d.Id = b.WebDomainId WHERE d.Name = 'www.news.example'"));
                    Assert.Equal(120L, db.Scalar("SELECT Duration FROM tbl_Pause"));
                    // The three chronology entries give two logging rows and one power action. The
                    // two logging names are expected in this order.
                    Assert.Equal("UserLogon,UserLock", db.Scalar("SELECT group_concat(a.Name) FROM tbl_UserLogging l JOIN tbl_LoggingAction a ON a.Id = l.LoggingActionId"));
                    Assert.Equal("SystemStart", db.Scalar("SELECT a.Name FROM tbl_WorkstationAction w JOIN tbl_PowerAction a ON a.Id = w.PowerUpActionId"));
                    Assert.Equal(7L, db.Scalar("SELECT WebCategoryDomainId FROM tbl_WebDomainWebCategoryDomain"));

                    // The same file again: reported as already imported, no rows added, moved aside.
                    File.WriteAllText(Path.Combine(waFolder, "wa.xml"), xml);
                    ImportOnOwnThread(new BackupManagerWa(new FileSystemProvider(), provider, configuration));

                    // Two backup files means the second wa.xml was moved under a name that does
                    // not clash with the first.
                    Assert.Equal(2, Directory.GetFiles(backupFolder).Length);
                    // The counts match the first import, so the repeated file added no rows.
                    Assert.Equal(1L, db.Count("tbl_UserTimeFrame"));
                    Assert.Equal(1L, db.Count("tbl_TimeFrame"));
                    Assert.Equal(1L, db.Count("tbl_ForegroundApplication"));
                    Assert.Equal(2L, db.Count("tbl_UserLogging"));
                }
            }
        }

        [Fact]
        public void ImportAppDataStoresEveryEventOfAFileAgainstItsWorkstationAndMovesTheFile()
        {
            // AppDb.db with makeWaDb false, because this import writes to the app tables
            // (Workstations, Events, AppDataEvents).
            using (var db = new TempDb("AppDb.db", makeWaDb: false))
            {
                string appFolder = Directory.CreateDirectory(Path.Combine(db.Folder, "AppData")).FullName;
                string backupFolder = Directory.CreateDirectory(Path.Combine(db.Folder, "BackupAppData")).FullName;
                var configuration = Settings("local.clientManagementService.appDataPath", appFolder, "local.data2Db.appDataBackupPath", backupFolder);
                var collection = new AppEventCollection();
                // The workstation written with the collection is the one the events are stored
                // against.
                collection.Workstation = new Workstation(configuration) { WorkstationCode = "5b0f3f4e-1c61-4f55-9d0e-0c6f4a3a1b01", WorkstationName = "PC-1" };
                collection.Events.Add(new AppEvent(AppEventType.Wa, 1000, null, new Property("Time", new DateTime(2024, 3, 4, 10, 1, 0))) { Nr = 1 });
                collection.Events.Add(new AppEvent(AppEventType.Wa, 1002, null, new Property("Time", new DateTime(2024, 3, 4, 10, 30, 0))) { Nr = 2 });
                File.WriteAllText(Path.Combine(appFolder, "app.xml"), Dorsavan.AppEvents.Utils.SerializeAppEvents(collection));

                // Unlike the Wa import, this import runs on the test thread.
                new BackupManager(new FileSystemProvider(), new DataProvider(db.ConnectionString), configuration).ImportAppData();

                Assert.True(File.Exists(Path.Combine(backupFolder, "app.xml")));
                Assert.Equal("PC-1", db.Scalar("SELECT Name FROM Workstations"));
                Assert.Equal(2L, db.Count("Events"));
                // Each event id is paired with the Nr it had in the file.
                Assert.Equal("1000:1,1002:2", db.Scalar("SELECT group_concat(e.Id || ':' || a.AppEventNr) FROM AppDataEvents a JOIN Events e ON e.Id = a.EventId JOIN Workstations w ON w.Id = a.WorkstationId"));
            }
        }
    }
}

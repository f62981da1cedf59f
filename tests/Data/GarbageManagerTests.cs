using System;
using System.IO;
using Dorsavan.AppEvents;
using Dorsavan.Configuration;
using Dorsavan.Configuration.Provider;
using Dorsavan.Data2Db;
using Dorsavan.GarbageManager;
using Xunit;

namespace Dorsavan.Tests.Data
{
    /// <summary>
    /// GarbageManagerPlugin sets the process-wide LogServerDb settings, which the LogServer tests
    /// set too, so these tests run in the collection of those tests, never beside them.
    /// </summary>
    [Collection("Test collection for Dorsavan.Tests.LogServer.LogServerTests")]
    public class GarbageManagerTests
    {
        /// <summary>
        /// A collection of the main log region (0) whose last event is at the given time.
        /// </summary>
        private static string WriteCollection(string root, DateTime end, int nr)
        {
            // One folder per day of the collection's end, named yyyy-MM-dd.
            string folder = Path.Combine(Path.Combine(root, @"AppInfo\All\"), end.ToString("yyyy-MM-dd"));
            Directory.CreateDirectory(folder);
            string data = Path.Combine(folder, "appInfo.all." + nr + ".xml");
            File.WriteAllText(data, Dorsavan.AppEvents.Utils.SerializeAppEvents(new AppEventCollection()));
            // The index makes the collection span the five minutes up to end. The clean decides by
            // this end time.
            var index = new AppEventCollectionIndex { Nr = nr, CollectionStartTime = end.AddMinutes(-5), CollectionEndTime = end, CollectionFileName = Path.GetFileName(data), DataIntegrity = new byte[32] };
            File.WriteAllText(Path.Combine(folder, "appInfo.all." + nr + ".index.xml"), Dorsavan.AppEvents.Utils.SerializeAppEventCollectionIndex(index));
            return data;
        }

        /// <summary>
        /// A time frame ending at the given time, with the rows that hang from it.
        /// </summary>
        private static void InsertTimeFrame(TempDb db, int id, DateTime to)
        {
            // Every row takes the same id as its frame, so the rows of one frame can be told apart
            // after the clean. Each frame spans the hour up to to.
            db.Scalar(string.Format(
                "INSERT INTO tbl_TimeFrame (Id, DateTimeFrom, DateTimeTo) VALUES ({0}, '{1:yyyy-MM-dd HH:mm:ss}', '{2:yyyy-MM-dd HH:mm:ss}');" +
                "INSERT INTO tbl_WorkstationTimeFrame (Id, WorkstationId, TimeFrameId) VALUES ({0}, 1, {0});" +
                "INSERT INTO tbl_UserTimeFrame (Id, UserId, WorkstationTimeFrameId) VALUES ({0}, 1, {0});" +
                "INSERT INTO tbl_ForegroundApplication (UserTimeFrameId, Duration) VALUES ({0}, 10);" +
                "INSERT INTO tbl_WebBrowsing (UserTimeFrameId, Duration) VALUES ({0}, 10);" +
                "INSERT INTO tbl_WorkstationAction (WorkStationTimeFrameId, PowerUpActionId) VALUES ({0}, 1);", id, to.AddHours(-1), to));
        }

        [Fact]
        public void CleanDeletesLogCollectionsOlderThanTheLogsAgeAndWaDbRowsOlderThanSixMonths()
        {
            using (var db = new TempDb())
            {
                string root = Path.Combine(db.Folder, "Logs");
                var configuration = new ConfigurationProvider(new ConfigurationPoolMemory());
                configuration.Local.LogServerDatabase.RootPath.SetValue(root);
                // LogsAge is in seconds: 10 × 24 × 3600 = 864000, ten days.
                configuration.Configuration.GarbageManager.LogsAge.SetValue(10 * 24 * 3600);
                configuration.Local.Data2Db.WaDbConnectionString.SetValue(db.ConnectionString);
                // 20 and 2 days old, on either side of the ten days.
                string oldCollection = WriteCollection(root, DateTime.Now.AddDays(-20), 1);
                string newCollection = WriteCollection(root, DateTime.Now.AddDays(-2), 2);
                // 7 and 5 months old, on either side of six months.
                InsertTimeFrame(db, 1, DateTime.Now.AddMonths(-7));
                InsertTimeFrame(db, 2, DateTime.Now.AddMonths(-5));

                new GarbageManagerPlugin(configuration).TriggerClean();

                Assert.False(File.Exists(oldCollection));
                Assert.True(File.Exists(newCollection));
                foreach (string table in new[] { "tbl_TimeFrame", "tbl_WorkstationTimeFrame", "tbl_UserTimeFrame", "tbl_ForegroundApplication", "tbl_WebBrowsing", "tbl_WorkstationAction" })
                {
                    Assert.Equal(1L, db.Count(table));
                }
                // The web browsing row left is the one of frame 2, the newer frame.
                Assert.Equal(2L, db.Scalar("SELECT UserTimeFrameId FROM tbl_WebBrowsing"));
            }
        }

        [Fact]
        public void WithNoLicenceTheData2DbAndGarbageManagerPluginsStartNothing()
        {
            // A fresh configuration holds no licence, so Start returns 0 and neither plugin runs.
            var configuration = new ConfigurationProvider(new ConfigurationPoolMemory());
            var data2Db = new Data2DbPlugin(configuration);
            var garbageManager = new GarbageManagerPlugin(configuration);

            Assert.Equal(0, data2Db.Start());
            Assert.Equal(0, garbageManager.Start());
            Assert.False(data2Db.IsRunning());
            Assert.False(garbageManager.IsRunning());
        }
    }
}

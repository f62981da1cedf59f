using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Talderia.Dorsavan.Data;
using Talderia.Dorsavan.DataLayer;
using Talderia.Dorsavan.Interfaces;
using Xunit;

namespace Dorsavan.Tests.Statistics
{
    /// <summary>
    /// A WaDb made from the shipped schema (043 WaDb.sql), with records inserted as Data2Db stores
    /// them: users alice (1) and bob (2), computers PC1 (1) and PC2 (2), time frames on Monday
    /// 2024-03-04 at 9:00 and 14:00 and on Saturday 2024-03-09 at 10:00.
    /// Web: work.example (category Working) 600+200 Mon by alice on PC1, 1000 Sat by bob on PC2;
    /// news.example (no category, Neutral) 300 alice, 100 bob Mon 9:00;
    /// games.example (set NonWorking) 900 alice Mon 14:00, 50 bob Mon 9:00.
    /// </summary>
    public class SQLiteDataProviderTests : IDisposable
    {
        /// <summary>
        /// The window covers all of March 2024. Midnight to 24 h spans whole days.
        /// </summary>
        private static readonly DateTime From = new DateTime(2024, 3, 1);
        private static readonly DateTime To = new DateTime(2024, 3, 31);
        private static readonly TimeSpan Midnight = TimeSpan.Zero;
        private static readonly TimeSpan EndOfDay = TimeSpan.FromHours(24);

        private readonly string _file = Path.Combine(Path.GetTempPath(), "wadb-" + Guid.NewGuid().ToString("N") + ".db");
        private readonly SQLiteDataProvider _provider;

        public SQLiteDataProviderTests()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // This walks up from the output folder to the folder that holds the source schema.
            while (!File.Exists(Path.Combine(dir, "Dorsavan.WaDbProvider", "src", "WaDb.sql")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            Run(File.ReadAllText(Path.Combine(dir, "Dorsavan.WaDbProvider", "src", "WaDb.sql")));
            // Time frames per user: 1 is alice/PC1 Mon 9:00, 2 is alice/PC1 Mon 14:00, 3 is
            // bob/PC2 Mon 9:00, 4 is bob/PC2 Sat 10:00. Totals: work 600+200+1000=1800, news
            // 300+100=400, games 900+50=950; edit 1200+100=1300, cards 400; pauses 60+30+500=590.
            Run(@"INSERT INTO tbl_User (Id, UserDomainId, Name, Sid) VALUES (1, NULL, 'alice', 'S-1'), (2, NULL, 'bob', 'S-2');
                  INSERT INTO tbl_Workstation (Id, Name) VALUES (1, 'PC1'), (2, 'PC2');
                  INSERT INTO tbl_TimeFrame (Id, DateTimeFrom, DateTimeTo) VALUES (1, @mon9, @mon10), (2, @mon14, @mon15), (3, @sat10, @sat11);
                  INSERT INTO tbl_WorkstationTimeFrame (Id, WorkstationId, TimeFrameId) VALUES (1, 1, 1), (2, 1, 2), (3, 2, 1), (4, 2, 3);
                  INSERT INTO tbl_UserTimeFrame (Id, UserId, WorkstationTimeFrameId) VALUES (1, 1, 1), (2, 1, 2), (3, 2, 3), (4, 2, 4);
                  INSERT INTO tbl_WebDomain (Id, Name) VALUES (1, 'work.example'), (2, 'news.example'), (3, 'games.example');
                  INSERT INTO tbl_WebCategory (Id, Name, WorkingTypeId) VALUES (1, 'Business', 1);
                  INSERT INTO tbl_WebDomainWebCategoryDomain (WebDomainId, WebCategoryDomainId) VALUES (1, 1);
                  INSERT INTO tbl_WebDomainWorkingType (UserId, WorkingTypeId, WebDomainId) VALUES (NULL, 2, 3);
                  INSERT INTO tbl_WebBrowsing (UserTimeFrameId, WebDomainId, Duration) VALUES
                    (1, 1, 600), (1, 2, 300), (2, 1, 200), (2, 3, 900), (3, 2, 100), (3, 3, 50), (4, 1, 1000);
                  INSERT INTO tbl_AppDescription (Id, Name) VALUES (1, 'Text editor'), (2, 'Card game');
                  INSERT INTO tbl_Application (Id, Name) VALUES (1, 'edit.exe'), (2, 'cards.exe');
                  INSERT INTO tbl_AppDescriptionWorkingType (UserId, WorkingTypeId, AppDescriptionId) VALUES (NULL, 2, 2);
                  INSERT INTO tbl_ForegroundApplication (UserTimeFrameId, ApplicationId, AppDescriptionId, Duration) VALUES
                    (1, 1, 1, 1200), (3, 2, 2, 400), (4, 1, 1, 100);
                  INSERT INTO tbl_Pause (UserTimeFrameId, Duration) VALUES (1, 60), (3, 30), (2, 500);");
            _provider = new SQLiteDataProvider("Data Source=" + _file, new DateTimeProvider());
        }

        public void Dispose()
        {
            // Pooled connections keep the file open, so they are released before it is deleted.
            SQLiteConnection.ClearAllPools();
            File.Delete(_file);
        }

        private void Run(string sql)
        {
            using (var connection = new SQLiteConnection("Data Source=" + _file))
            using (var cmd = new SQLiteCommand(sql, connection))
            {
                connection.Open();
                // Dates bound as DateTime parameters, the way NHibernate writes them for Data2Db.
                var days = new Dictionary<string, DateTime>
                {
                    { "@mon9", new DateTime(2024, 3, 4, 9, 0, 0) }, { "@mon10", new DateTime(2024, 3, 4, 10, 0, 0) },
                    { "@mon14", new DateTime(2024, 3, 4, 14, 0, 0) }, { "@mon15", new DateTime(2024, 3, 4, 15, 0, 0) },
                    { "@sat10", new DateTime(2024, 3, 9, 10, 0, 0) }, { "@sat11", new DateTime(2024, 3, 9, 11, 0, 0) },
                };
                // Only parameters the statement names are bound, so the schema script runs with
                // none.
                foreach (var day in days.Where(d => sql.Contains(d.Key)))
                {
                    cmd.Parameters.Add(new SQLiteParameter(day.Key, DbType.DateTime) { Value = day.Value });
                }
                cmd.ExecuteNonQuery();
            }
        }

        private GetWebResult Web(int top = 50, int offset = 0, string search = null, TimeSpan? fromTime = null, TimeSpan? toTime = null,
            EDayOfWeek days = EDayOfWeek.All, ETypeFilter filter = ETypeFilter.All, List<long> users = null, List<long> computers = null,
            EOrderWebByColumn column = EOrderWebByColumn.Duration, EOrder order = EOrder.Desc)
        {
            // Unset times default to the whole day.
            return _provider.GetWeb(top, offset, search, From, To, fromTime ?? Midnight, toTime ?? EndOfDay, days, filter, users, computers, column, order);
        }

        private static string Names(GetWebResult result)
        {
            // Each row is shown as its domain's first label and its seconds, for example
            // "work=1800".
            return string.Join(" ", result.Data.Select(r => r.Name.Split('.')[0] + "=" + r.Duration.TotalSeconds));
        }

        [Fact]
        public void WebDomainsOfAWindowArePagedSortedAndFiltered()
        {
            // Top 2 of 3 domains leaves one more, so HasNextPage is true. Offset 2 holds only
            // news.
            GetWebResult page1 = Web(top: 2);
            Assert.True(page1.HasNextPage);
            Assert.Equal("work=1800 games=950", Names(page1));
            Assert.Equal("Working NonWorking", string.Join(" ", page1.Data.Select(r => r.RowType)));
            GetWebResult page2 = Web(top: 2, offset: 2);
            Assert.False(page2.HasNextPage);
            Assert.Equal("news=400", Names(page2));

            Assert.Equal("news=400 games=950 work=1800", Names(Web(order: EOrder.Asc)));
            Assert.Equal("games=950 news=400 work=1800", Names(Web(column: EOrderWebByColumn.Domain, order: EOrder.Asc)));
            Assert.Equal("work=1800 news=400 games=950", Names(Web(column: EOrderWebByColumn.Domain)));
            // Sorting by type ascending gives NonWorking, Neutral, Working.
            Assert.Equal("games=950 news=400 work=1800", Names(Web(column: EOrderWebByColumn.Type, order: EOrder.Asc)));
            Assert.Equal("work=1800 news=400 games=950", Names(Web(column: EOrderWebByColumn.Type)));

            // Allow|Deny keeps Working and NonWorking domains and drops Neutral news.
            Assert.Equal("work=1800 games=950", Names(Web(filter: ETypeFilter.Allow | ETypeFilter.Deny)));
            Assert.Equal("", Names(Web(filter: ETypeFilter.None)));
            // Search ignores case.
            Assert.Equal("news=400", Names(Web(search: "NEWS")));
            // The 14:00 frame starts at toTime and is left out. work = 600 (Mon 9:00) + 1000 (Sat
            // 10:00) = 1600, and games keeps only bob's 50.
            Assert.Equal("work=1600 news=400 games=50", Names(Web(fromTime: TimeSpan.FromHours(9), toTime: TimeSpan.FromHours(14))));
            // Monday is the only working day with data: work 600+200=800. Saturday's 1000 drops
            // out.
            Assert.Equal("games=950 work=800 news=400", Names(Web(days: EDayOfWeek.Working)));
            Assert.Equal("work=1000", Names(Web(days: EDayOfWeek.Saturday)));
            // Bob (user 2): work 1000 on Saturday, news 100, games 50.
            Assert.Equal("work=1000 news=100 games=50", Names(Web(users: new List<long> { 2 })));
            // PC1 holds only alice's frames: games 900, work 800, news 300.
            Assert.Equal("games=900 work=800 news=300", Names(Web(computers: new List<long> { 1 })));
            // March 5 to 8 has no time frames, so the result is empty.
            Assert.Equal("", Names(_provider.GetWeb(50, 0, null, new DateTime(2024, 3, 5), new DateTime(2024, 3, 8), Midnight, EndOfDay,
                EDayOfWeek.All, ETypeFilter.All, null, null, EOrderWebByColumn.Duration, EOrder.Desc)));
        }

        [Fact]
        public void ApplicationsAndPausesOfAWindowComeWithTheirTypesAndDurations()
        {
            var apps = _provider.GetApplication(50, 0, null, From, To, Midnight, EndOfDay, EDayOfWeek.All, ETypeFilter.All, null, null,
                EOrderAppByColumn.Application, EOrder.Asc).Data.ToList();
            // Card game has a NonWorking rule (400 s). Text editor has none, so it is Neutral:
            // 1200+100=1300 s.
            Assert.Equal(new[] { "Card game", "Text editor" }, apps.Select(a => a.Name));
            Assert.Equal("NonWorking Neutral", string.Join(" ", apps.Select(a => a.RowType)));
            Assert.Equal(new[] { 400.0, 1300.0 }, apps.Select(a => a.Duration.TotalSeconds));
            Assert.Equal("edit.exe", apps[1].Process);
            // Search ignores case here too. Only Text editor is Neutral.
            Assert.Equal("Text editor", _provider.GetApplication(1, 0, "EDIT", From, To, Midnight, EndOfDay, EDayOfWeek.All,
                ETypeFilter.Neutral, null, null, EOrderAppByColumn.Duration, EOrder.Desc).Data.Single().Name);

            // Top 1 by duration is the 500 s pause of the Mon 14:00 frame. The other pause is
            // left, so HasNextPage is true.
            GetPauseResult pauses = _provider.GetPause(1, 0, From, To, Midnight, EndOfDay, EDayOfWeek.All, null, null,
                EOrderPauseByColumn.Duration, EOrder.Desc);
            Assert.True(pauses.HasNextPage);
            PauseRow longest = pauses.Data.Single();
            Assert.Equal(new DateTime(2024, 3, 4, 14, 0, 0), longest.From);
            Assert.Equal(new DateTime(2024, 3, 4, 15, 0, 0), longest.To);
            Assert.Equal(500, longest.Duration.TotalSeconds);
            var byInterval = _provider.GetPause(50, 0, From, To, Midnight, EndOfDay, EDayOfWeek.All, null, null,
                EOrderPauseByColumn.Interval, EOrder.Asc).Data.ToList();
            // Pauses of one time frame are summed across computers: 60+30=90 for Mon 9:00, then
            // 500 for Mon 14:00.
            Assert.Equal(new[] { 90.0, 500.0 }, byInterval.Select(p => p.Duration.TotalSeconds));
        }

        [Fact]
        public void SetTypesChangeWhatLaterQueriesReport()
        {
            // A later set replaces an earlier one: games goes Neutral, then Working.
            _provider.SetDomainType(2, ERowType.Working);
            _provider.SetDomainType(3, ERowType.Neutral);
            _provider.SetDomainType(3, ERowType.Working);
            // Ids 1 and 2 are Text editor and Card game.
            _provider.SetApplicationType(1, ERowType.Working);
            _provider.SetApplicationType(2, ERowType.Neutral);

            Assert.Equal("Working Working Working", string.Join(" ", Web().Data.Select(r => r.RowType)));
            Assert.Equal("work=1800 games=950 news=400", Names(Web(filter: ETypeFilter.Allow)));
            var apps = _provider.GetApplication(50, 0, null, From, To, Midnight, EndOfDay, EDayOfWeek.All, ETypeFilter.All, null, null,
                EOrderAppByColumn.Application, EOrder.Asc).Data;
            Assert.Equal("Neutral Working", string.Join(" ", apps.Select(a => a.RowType)));

            RuleResult rules = _provider.GetStatistics();
            // news and games are each counted once, though games was set twice. work's type comes
            // from its category, not from a user set.
            Assert.Equal(2, rules.DomainSetByUserPositiveCount);
        }

        [Fact]
        public void GetStatisticsCountsTheRules()
        {
            RuleResult rules = _provider.GetStatistics();
            // Only Card game has an application rule, and it is negative.
            Assert.Equal(0, rules.AppPositiveCount);
            Assert.Equal(1, rules.AppNegativeCount);
            Assert.Equal(2, rules.AppTotalCount);
            // work is positive through its category, and games is negative through its rule.
            Assert.Equal(1, rules.DomainPositiveCount);
            Assert.Equal(1, rules.DomainNegativeCount);
            Assert.Equal(3, rules.DomainTotalCount);
            Assert.Equal(0, rules.DomainSetByUserPositiveCount);
            // games' NonWorking rule is the one domain type set by a user.
            Assert.Equal(1, rules.DomainSetByUserNegativeCount);
            Assert.Equal(0, rules.DomainSetByUserNeutralCount);
        }

        [Fact]
        public void Top5UsersAreRankedByTheirTime()
        {
            // Domain 1 is work: bob has 1000 s on Saturday, alice 200+600=800 s.
            List<ITopUserItem> top = _provider.GetTop5UsersForDomains(1, From, To, Midnight, EndOfDay, EDayOfWeek.All, null, null);
            Assert.Equal(new[] { "bob", "alice" }, top.Select(u => u.UserName));
            Assert.Equal(new[] { 1000.0, 800.0 }, top.Select(u => u.Duration.TotalSeconds));
            // Bob's edit.exe time is on Saturday, so only alice's Monday time counts.
            top = _provider.GetTop5UsersForApplication(1, From, To, Midnight, EndOfDay, EDayOfWeek.Working, null, null);
            Assert.Equal("alice", top.Single().UserName);
        }

        [Fact]
        public void ChartSeriesPutsRecordsIntoTheirWeekDayOrHour()
        {
            // The Year interval gives one point per week of the window.
            RawData weeks = _provider.GetChartSeries(From, To, Midnight, EndOfDay, EDayOfWeek.All, null, null, ESelectedInterval.Year);
            List<SnapShot2> points = weeks.GetSnapShots(ESelectedTabs.Web | ESelectedTabs.Pause);
            Assert.Equal(WeekUtils.GetWeeks(From, To).Count, points.Count);
            SnapShot2 week = points.Single(p => p.DateTime <= new DateTime(2024, 3, 4) && p.DateTime.AddDays(7) > new DateTime(2024, 3, 9));
            // Web and pauses only: 1800 working, 400 neutral, 950 non-working, and 60+30+500=590
            // pause. The 1300 s of applications are left out.
            Assert.Equal(1800, week.Working.TotalSeconds);
            Assert.Equal(400, week.Neutral.TotalSeconds);
            Assert.Equal(950, week.NonWorking.TotalSeconds);
            Assert.Equal(590, week.Pause.TotalSeconds);

            // The Month interval gives one entry per day: index 0 is March 1, index 3 is Monday
            // March 4, index 8 is Saturday March 9.
            RawData days = _provider.GetChartSeries(From, To, Midnight, EndOfDay, EDayOfWeek.All, null, null, ESelectedInterval.Month);
            Assert.Equal(31, days.Application.Count);
            Assert.Equal(1200, days.Application[3].Neutral);
            Assert.Equal(100, days.Application[8].Neutral);

            // Monday 8:00 to 16:00 for alice gives 8 hourly points, with 14:00 at index 6 and 9:00
            // at index 1.
            RawData hours = _provider.GetChartSeries(new DateTime(2024, 3, 4), new DateTime(2024, 3, 4), TimeSpan.FromHours(8),
                TimeSpan.FromHours(16), EDayOfWeek.All, new List<long> { 1 }, null, ESelectedInterval.Day);
            points = hours.GetSnapShots(ESelectedTabs.All);
            Assert.Equal(8, points.Count);
            Assert.Equal(new DateTime(2024, 3, 4, 14, 0, 0), points[6].DateTime);
            Assert.Equal(200, points[6].Working.TotalSeconds);
            Assert.Equal(900, points[6].NonWorking.TotalSeconds);
            // At 9:00, news 300 + edit.exe 1200 = 1500 neutral seconds.
            Assert.Equal(1500, points[1].Neutral.TotalSeconds);
        }

        [Fact]
        public void DeletingAComputerRemovesItsRecords()
        {
            Assert.Equal(new[] { "PC1", "PC2" }, _provider.GetComputers().Select(c => c.Name));
            // LastActivity is the end of the computer's last frame, Sat 11:00.
            Assert.Equal(new DateTime(2024, 3, 9, 11, 0, 0), _provider.GetComputers()[1].LastActivity);
            // PC2's records go with it and only alice's remain. Users are kept.
            _provider.DeleteWorkstation(2);
            Assert.Equal("PC1", _provider.GetComputers().Single().Name);
            Assert.Equal("games=900 work=800 news=300", Names(Web()));
            Assert.Equal(2, _provider.GetUsers().Count);
            // Bob's records went with PC2, so deleting alice leaves no web data.
            _provider.DeleteUser(1);
            Assert.Equal("bob", _provider.GetUsers().Single().Name);
            Assert.Equal("", Names(Web()));
            // COUNT(*) comes back from SQLite as a 64-bit integer, hence 0L.
            Assert.Equal(0L, _provider.ExecuteCommand("SELECT COUNT(*) AS n FROM tbl_UserTimeFrame").Rows[0]["n"]);
        }
    }
}

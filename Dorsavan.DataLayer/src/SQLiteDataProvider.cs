using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using Talderia.Dorsavan.Data;
using Talderia.Dorsavan.Interfaces;

namespace Talderia.Dorsavan.DataLayer
{
    /// <summary>
    /// IDataProvider over the WaDb SQLite database (043's WaDb.sql). A record belongs to the
    /// window when its time frame starts on a date from..to, at a time of day fromTime..toTime
    /// (toTime excluded) and on a selected day of week, and its user and workstation are in the
    /// lists (a null list selects all). Durations are stored in seconds. A domain's working type
    /// is its row in view_WebDomainWorkingType, an application's the row of its description in
    /// tbl_AppDescriptionWorkingType; the rows the viewer writes have no UserId.
    /// </summary>
    public class SQLiteDataProvider : IDataProvider
    {
        // The working type as ERowType (NonWorking 0, Neutral 1, Working 2) from tbl_WorkingType's
        // name; no type is Neutral.
        private const string ROW_TYPE = "CASE wt.[Name] WHEN 'NonWorking' THEN 0 WHEN 'Working' THEN 2 ELSE 1 END";

        /// <summary>
        /// Every query opens its own connection from this string and closes it before returning. No
        /// connection is kept between calls.
        /// </summary>
        private readonly string _connectionString;
        private readonly DateTimeProvider _dateTimeProvider;

        public Logger Logger { get; set; }

        public SQLiteDataProvider(string connectionString, DateTimeProvider dateTimeProvider)
        {
            _connectionString = connectionString;
            _dateTimeProvider = dateTimeProvider;
        }

        #region Lists

        public GetWebResult GetWeb(int top, int offset, string searchText,
            DateTime from, DateTime to, TimeSpan fromTime, TimeSpan toTime, EDayOfWeek dayOfWeek,
            ETypeFilter filter, List<Int64> userIdList, List<Int64> workstationIdList, EOrderWebByColumn orderByColumn, EOrder ascDesc)
        {
            // Indexed by (int)orderByColumn, so the entries must stay in the order of the enum's
            // values: RowType, Name, Duration.
            string[] columns = { "[RowType]", "[Name] COLLATE NOCASE", "[Duration]" };
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                // The type filter sits in the outer query because RowType is computed per grouped
                // domain. Only the rows without UserId are joined, so a domain with rules for
                // several users is counted once and its durations are not multiplied.
                string sql =
                    "SELECT * FROM (SELECT wd.[Id] AS [Id], wd.[Name] AS [Name], " + ROW_TYPE + " AS [RowType], SUM(wb.[Duration]) AS [Duration]" +
                    " FROM [tbl_WebBrowsing] wb" +
                    " JOIN " + Selection(cmd, from, to, fromTime, toTime, dayOfWeek, userIdList, workstationIdList) + " sel ON sel.[Id] = wb.[UserTimeFrameId]" +
                    " JOIN [tbl_WebDomain] wd ON wd.[Id] = wb.[WebDomainId]" +
                    " LEFT JOIN [view_WebDomainWorkingType] v ON v.[WebDomainId] = wd.[Id] AND v.[UserId] IS NULL" +
                    " LEFT JOIN [tbl_WorkingType] wt ON wt.[Id] = v.[WorkingTypeId]" +
                    " WHERE @search IS NULL OR wd.[Name] LIKE '%' || @search || '%'" +
                    " GROUP BY wd.[Id])" +
                    " WHERE [RowType] IN (" + TypeList(cmd, filter) + ")" +
                    OrderAndPage(cmd, columns[(int)orderByColumn], ascDesc, top, offset);
                cmd.CommandText = sql;
                // An empty search becomes NULL, which turns the LIKE filter off.
                cmd.Parameters.AddWithValue("@search", string.IsNullOrEmpty(searchText) ? null : searchText);

                List<WebRow> rows = Read(cmd, r => new WebRow
                {
                    Id = r.GetInt64(0),
                    Name = r.GetString(1),
                    RowType = (ERowType)r.GetInt64(2),
                    Duration = TimeSpan.FromSeconds(r.GetInt64(3))
                });
                // OrderAndPage asks for top + 1 rows. An extra row means a further page exists and
                // is then dropped: with top 20, reading 21 rows gives true and 20 rows.
                return new GetWebResult(rows.Count > top, rows.Take(top));
            }
        }

        public GetApplicationResult GetApplication(int top, int offset, string searchText,
            DateTime from, DateTime to, TimeSpan fromTime, TimeSpan toTime, EDayOfWeek dayOfWeek,
            ETypeFilter filter, List<Int64> userIdList, List<Int64> workstationIdList, EOrderAppByColumn orderByColumn, EOrder ascDesc)
        {
            // Same ordering rule as in GetWeb, here for EOrderAppByColumn.
            string[] columns = { "[RowType]", "[Name] COLLATE NOCASE", "[Duration]" };
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                // Path and Process are bare columns beside MAX(fa.[Duration]), so SQLite takes them
                // from the description's longest record.
                string sql =
                    "SELECT [Id], [Name], [Path], [Process], [RowType], [Duration] FROM (" +
                    "SELECT ad.[Id] AS [Id], ad.[Name] AS [Name], dn.[Name] || dir.[Name] AS [Path], app.[Name] AS [Process]," +
                    " " + ROW_TYPE + " AS [RowType], SUM(fa.[Duration]) AS [Duration], MAX(fa.[Duration])" +
                    " FROM [tbl_ForegroundApplication] fa" +
                    " JOIN " + Selection(cmd, from, to, fromTime, toTime, dayOfWeek, userIdList, workstationIdList) + " sel ON sel.[Id] = fa.[UserTimeFrameId]" +
                    " JOIN [tbl_AppDescription] ad ON ad.[Id] = fa.[AppDescriptionId]" +
                    " LEFT JOIN [tbl_Application] app ON app.[Id] = fa.[ApplicationId]" +
                    " LEFT JOIN [tbl_DriveName] dn ON dn.[Id] = fa.[DriveNameId]" +
                    " LEFT JOIN [tbl_Directory] dir ON dir.[Id] = fa.[DirectoryId]" +
                    " LEFT JOIN [tbl_AppDescriptionWorkingType] adwt ON adwt.[AppDescriptionId] = ad.[Id] AND adwt.[UserId] IS NULL" +
                    " LEFT JOIN [tbl_WorkingType] wt ON wt.[Id] = adwt.[WorkingTypeId]" +
                    " WHERE @search IS NULL OR ad.[Name] LIKE '%' || @search || '%' OR app.[Name] LIKE '%' || @search || '%'" +
                    " GROUP BY ad.[Id])" +
                    " WHERE [RowType] IN (" + TypeList(cmd, filter) + ")" +
                    OrderAndPage(cmd, columns[(int)orderByColumn], ascDesc, top, offset);
                // The outer query names its columns to leave out the MAX column. Path is NULL when
                // the drive or the directory is missing, because || with NULL gives NULL, and it
                // is then read as null. The search also matches the process name.
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@search", string.IsNullOrEmpty(searchText) ? null : searchText);

                List<ApplicationRow> rows = Read(cmd, r => new ApplicationRow
                {
                    Id = r.GetInt64(0),
                    Name = r.GetString(1),
                    Path = r.IsDBNull(2) ? null : r.GetString(2),
                    Process = r.IsDBNull(3) ? null : r.GetString(3),
                    RowType = (ERowType)r.GetInt64(4),
                    Duration = TimeSpan.FromSeconds(r.GetInt64(5))
                });
                // As in GetWeb, the extra row only signals a further page.
                return new GetApplicationResult(rows.Count > top, rows.Take(top));
            }
        }

        public GetPauseResult GetPause(int top, int offset, DateTime from, DateTime to, TimeSpan fromTime, TimeSpan toTime, EDayOfWeek dayOfWeek, List<
            Int64> userIdList, List<Int64> workstationIdList, EOrderPauseByColumn orderByColumn, EOrder ascDesc)
        {
            // Indexed by (int)orderByColumn: From, then Duration.
            string[] columns = { "[From]", "[Duration]" };
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                // Time frames with the same start and end form one row, so pauses of several users
                // or computers in one shared frame are added together.
                string sql =
                    "SELECT sel.[DateTimeFrom] AS [From], sel.[DateTimeTo] AS [To], SUM(p.[Duration]) AS [Duration]" +
                    " FROM [tbl_Pause] p" +
                    " JOIN " + Selection(cmd, from, to, fromTime, toTime, dayOfWeek, userIdList, workstationIdList) + " sel ON sel.[Id] = p.[UserTimeFrameId]" +
                    " GROUP BY sel.[DateTimeFrom], sel.[DateTimeTo]" +
                    OrderAndPage(cmd, columns[(int)orderByColumn], ascDesc, top, offset);
                cmd.CommandText = sql;

                List<PauseRow> rows = Read(cmd, r => new PauseRow
                {
                    From = r.GetDateTime(0),
                    To = r.GetDateTime(1),
                    Duration = TimeSpan.FromSeconds(r.GetInt64(2))
                });
                return new GetPauseResult(rows.Count > top, rows.Take(top));
            }
        }

        #endregion

        #region Working types

        public void SetDomainType(Int64 id, ERowType rowType)
        {
            SetType("tbl_WebDomainWorkingType", "WebDomainId", id, rowType);
        }

        public void SetApplicationType(Int64 id, ERowType rowType)
        {
            SetType("tbl_AppDescriptionWorkingType", "AppDescriptionId", id, rowType);
        }

        /// <summary>
        /// Updates the item's row without a user, or adds one.
        /// </summary>
        private void SetType(string table, string idColumn, long id, ERowType rowType)
        {
            // The update and the insert share these parameters. A rowType whose name is not in
            // tbl_WorkingType stores a NULL type, which ROW_TYPE later reads as Neutral.
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                cmd.Parameters.AddWithValue("@id", id);
                cmd.Parameters.AddWithValue("@type", rowType.ToString());
                cmd.CommandText = "UPDATE [" + table + "] SET [WorkingTypeId] = (SELECT [Id] FROM [tbl_WorkingType] WHERE [Name] = @type)" +
                    " WHERE [" + idColumn + "] = @id AND [UserId] IS NULL";
                // A row is added only when none without a user was updated, so repeated calls
                // update the added row instead of adding more.
                if (Execute(cmd) == 0)
                {
                    cmd.CommandText = "INSERT INTO [" + table + "] ([UserId], [WorkingTypeId], [" + idColumn + "])" +
                        " VALUES (NULL, (SELECT [Id] FROM [tbl_WorkingType] WHERE [Name] = @type), @id)";
                    Execute(cmd);
                }
            }
        }

        public List<WebCategory> LoadWebCategories()
        {
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                // A category with no type, or with an unknown one, reads as Neutral.
                cmd.CommandText = "SELECT c.[Id], c.[Name], " + ROW_TYPE + " FROM [tbl_WebCategory] c" +
                    " LEFT JOIN [tbl_WorkingType] wt ON wt.[Id] = c.[WorkingTypeId] ORDER BY c.[Name]";
                return Read(cmd, r => new WebCategory(r.GetInt64(0), r.GetString(1), (ERowType)r.GetInt64(2)));
            }
        }

        /// <summary>
        /// Marks the category as changed by the user, so that 040's updates keep its type.
        /// </summary>
        public void UpdateWebCategory(long categoryId, ERowType type)
        {
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                // As in SetType, an unknown type name leaves WorkingTypeId NULL.
                cmd.CommandText = "UPDATE [tbl_WebCategory] SET [WorkingTypeId] = (SELECT [Id] FROM [tbl_WorkingType] WHERE [Name] = @type)," +
                    " [IsChangedByUser] = 1 WHERE [Id] = @id";
                cmd.Parameters.AddWithValue("@id", categoryId);
                cmd.Parameters.AddWithValue("@type", type.ToString());
                Execute(cmd);
            }
        }

        public RuleResult GetStatistics()
        {
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                // A SELECT without FROM returns exactly one row, which Single relies on. Unlike
                // the lists, these counts take the working-type rows of every user, not only those
                // without UserId.
                cmd.CommandText =
                    "SELECT" +
                    " (SELECT COUNT(*) FROM [tbl_AppDescriptionWorkingType] t JOIN [tbl_WorkingType] wt ON wt.[Id] = t.[WorkingTypeId] WHERE wt.[Name] = 'Working')," +
                    " (SELECT COUNT(*) FROM [tbl_AppDescriptionWorkingType] t JOIN [tbl_WorkingType] wt ON wt.[Id] = t.[WorkingTypeId] WHERE wt.[Name] = 'NonWorking')," +
                    " (SELECT COUNT(*) FROM [tbl_AppDescription])," +
                    " (SELECT COUNT(*) FROM [view_WebDomainWorkingType] t JOIN [tbl_WorkingType] wt ON wt.[Id] = t.[WorkingTypeId] WHERE wt.[Name] = 'Working')," +
                    " (SELECT COUNT(*) FROM [view_WebDomainWorkingType] t JOIN [tbl_WorkingType] wt ON wt.[Id] = t.[WorkingTypeId] WHERE wt.[Name] = 'NonWorking')," +
                    " (SELECT COUNT(*) FROM [tbl_WebDomain])," +
                    " (SELECT COUNT(*) FROM [view_WebDomainWorkingType] t JOIN [tbl_WorkingType] wt ON wt.[Id] = t.[WorkingTypeId] WHERE t.[IsSetByUser] = '1' AND wt.[Name] = 'Working')," +
                    " (SELECT COUNT(*) FROM [view_WebDomainWorkingType] t JOIN [tbl_WorkingType] wt ON wt.[Id] = t.[WorkingTypeId] WHERE t.[IsSetByUser] = '1' AND wt.[Name] = 'NonWorking')," +
                    " (SELECT COUNT(*) FROM [view_WebDomainWorkingType] t JOIN [tbl_WorkingType] wt ON wt.[Id] = t.[WorkingTypeId] WHERE t.[IsSetByUser] = '1' AND wt.[Name] = 'Neutral')";
                return Read(cmd, r => new RuleResult
                {
                    AppPositiveCount = r.GetInt32(0),
                    AppNegativeCount = r.GetInt32(1),
                    AppTotalCount = r.GetInt32(2),
                    DomainPositiveCount = r.GetInt32(3),
                    DomainNegativeCount = r.GetInt32(4),
                    DomainTotalCount = r.GetInt32(5),
                    DomainSetByUserPositiveCount = r.GetInt32(6),
                    DomainSetByUserNegativeCount = r.GetInt32(7),
                    DomainSetByUserNeutralCount = r.GetInt32(8)
                }).Single();
            }
        }

        #endregion

        #region Chart

        /// <summary>
        /// One point per week of WeekUtils.GetWeeks(from, to) (Year), per day from..to (Month) or
        /// per hour from fromTime to toTime, all days of the window added up (Day); the point's
        /// DateTime is the week's first day, the day, or from's date plus the hour.
        /// </summary>
        public RawData GetChartSeries(DateTime from, DateTime to, TimeSpan fromTime, TimeSpan toTime, EDayOfWeek dayOfWeek, List<Int64> userIdList, List<Int64> workstationIdList, ESelectedInterval interval)
        {
            // Every point is created up front, so buckets without records stay in the series and
            // records are added into them.
            RawData result = new RawData() { Interval = interval };
            List<DateTime> points = new List<DateTime>();
            switch (interval)
            {
                case ESelectedInterval.Year:
                    points.AddRange(WeekUtils.GetWeeks(from, to).Select(w => w.From));
                    break;
                case ESelectedInterval.Month:
                    // The date of to is included: from the 3rd to the 5th gives three points.
                    for (DateTime d = from.Date; d <= to.Date; d = d.AddDays(1))
                    {
                        points.Add(d);
                    }
                    break;
                case ESelectedInterval.Day:
                    // toTime is excluded, as in Selection: 08:00 to 10:30 gives 08:00, 09:00 and
                    // 10:00.
                    for (TimeSpan t = fromTime; t < toTime; t = t.Add(TimeSpan.FromHours(1)))
                    {
                        points.Add(from.Date.Add(t));
                    }
                    break;
            }
            foreach (DateTime point in points)
            {
                // Each series gets its own SnapShot per point, in the same order, so one index
                // found serves all three.
                result.Web.Add(new SnapShot() { DateTime = point });
                result.Application.Add(new SnapShot() { DateTime = point });
                result.Pause.Add(new SnapShot() { DateTime = point });
            }

            // The bucket of a record: its date, or its time of day for hours.
            string bucket = interval == ESelectedInterval.Day ? "time(sel.[DateTimeFrom])" : "date(sel.[DateTimeFrom])";
            // string.Format fills {0}, so the SQL must contain no other braces. Pauses carry -1 in
            // place of a type so that they land in Pause below.
            string[] sources =
            {
                "SELECT " + bucket + ", " + ROW_TYPE + ", SUM(wb.[Duration]) FROM [tbl_WebBrowsing] wb JOIN {0} sel ON sel.[Id] = wb.[UserTimeFrameId]" +
                " LEFT JOIN [view_WebDomainWorkingType] v ON v.[WebDomainId] = wb.[WebDomainId] AND v.[UserId] IS NULL" +
                " LEFT JOIN [tbl_WorkingType] wt ON wt.[Id] = v.[WorkingTypeId] GROUP BY 1, 2",
                "SELECT " + bucket + ", " + ROW_TYPE + ", SUM(fa.[Duration]) FROM [tbl_ForegroundApplication] fa JOIN {0} sel ON sel.[Id] = fa.[UserTimeFrameId]" +
                " LEFT JOIN [tbl_AppDescriptionWorkingType] adwt ON adwt.[AppDescriptionId] = fa.[AppDescriptionId] AND adwt.[UserId] IS NULL" +
                " LEFT JOIN [tbl_WorkingType] wt ON wt.[Id] = adwt.[WorkingTypeId] GROUP BY 1, 2",
                "SELECT " + bucket + ", -1, SUM(p.[Duration]) FROM [tbl_Pause] p JOIN {0} sel ON sel.[Id] = p.[UserTimeFrameId] GROUP BY 1"
            };
            // In the order of sources: web, applications, pauses.
            List<SnapShot>[] series = { result.Web, result.Application, result.Pause };
            for (int s = 0; s < sources.Length; s++)
            {
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    // Each source has its own command, so Selection adds its parameters afresh for
                    // each one.
                    cmd.CommandText = string.Format(sources[s], Selection(cmd, from, to, fromTime, toTime, dayOfWeek, userIdList, workstationIdList));
                    foreach (var value in Read(cmd, r => new { Bucket = r.GetString(0), Type = r.GetInt64(1), Duration = r.GetInt64(2) }))
                    {
                        // A bucket outside the points is skipped, such as a date before the first
                        // week.
                        int i = PointIndex(interval, points, from, fromTime, value.Bucket);
                        if (i < 0 || i >= points.Count)
                        {
                            continue;
                        }
                        SnapShot snapShot = series[s][i];
                        switch (value.Type)
                        {
                            case -1: snapShot.Pause += value.Duration; break;
                            case (long)ERowType.NonWorking: snapShot.NonWorking += value.Duration; break;
                            case (long)ERowType.Working: snapShot.Working += value.Duration; break;
                            default: snapShot.Neutral += value.Duration; break;
                        }
                    }
                }
            }
            return result;
        }

        private static int PointIndex(ESelectedInterval interval, List<DateTime> points, DateTime from, TimeSpan fromTime, string bucket)
        {
            if (interval == ESelectedInterval.Day)
            {
                // time() gives "HH:MM:SS". With fromTime 08:30, a record at 09:10 gives
                // floor(0.67) = 0, the 08:30 point, and one at 10:45 gives 2.
                TimeSpan time = TimeSpan.Parse(bucket, CultureInfo.InvariantCulture);
                return (int)Math.Floor((time - fromTime).TotalHours);
            }
            // Matches the text that date() returns.
            DateTime date = DateTime.ParseExact(bucket, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            if (interval == ESelectedInterval.Month)
            {
                // Days after the date of from: starting on the 3rd, a record on the 5th has index
                // 2.
                return (int)(date - from.Date).TotalDays;
            }
            // A week's point is its first day: the last point that does not start after the date.
            return points.FindLastIndex(p => p <= date);
        }

        #endregion

        #region Users and computers

        public List<User> GetUsers()
        {
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                // NOCASE folds only ASCII letters.
                cmd.CommandText = "SELECT u.[Id], u.[Name], ud.[Name] FROM [tbl_User] u" +
                    " LEFT JOIN [tbl_UserDomain] ud ON ud.[Id] = u.[UserDomainId] ORDER BY u.[Name] COLLATE NOCASE";
                return Read(cmd, r => new User
                {
                    Id = r.GetInt64(0),
                    Name = r.IsDBNull(1) ? null : r.GetString(1),
                    DomainName = r.IsDBNull(2) ? null : r.GetString(2)
                });
            }
        }

        /// <summary>
        /// LastActivity is the end of the computer's last time frame.
        /// </summary>
        public List<Computer> GetComputers()
        {
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                // The LEFT JOINs keep computers that have no time frames. Their MAX is NULL and
                // reads as DateTime.MinValue. Convert accepts the value whether the reader returns
                // text or a date.
                cmd.CommandText = "SELECT w.[Id], w.[Name], MAX(tf.[DateTimeTo]) FROM [tbl_Workstation] w" +
                    " LEFT JOIN [tbl_WorkstationTimeFrame] wtf ON wtf.[WorkstationId] = w.[Id]" +
                    " LEFT JOIN [tbl_TimeFrame] tf ON tf.[Id] = wtf.[TimeFrameId]" +
                    " GROUP BY w.[Id] ORDER BY w.[Name] COLLATE NOCASE";
                return Read(cmd, r => new Computer
                {
                    Id = r.GetInt64(0),
                    Name = r.IsDBNull(1) ? null : r.GetString(1),
                    LastActivity = r.IsDBNull(2) ? DateTime.MinValue : Convert.ToDateTime(r.GetValue(2), CultureInfo.InvariantCulture)
                });
            }
        }

        /// <summary>
        /// Removes the user with everything recorded for it.
        /// </summary>
        public void DeleteUser(long userId)
        {
            // After the recorded data, the user's own working-type rows are removed before the
            // user row.
            DeleteRecords("SELECT [Id] FROM [tbl_UserTimeFrame] WHERE [UserId] = @id",
                "DELETE FROM [tbl_WebDomainWorkingType] WHERE [UserId] = @id;" +
                " DELETE FROM [tbl_AppDescriptionWorkingType] WHERE [UserId] = @id;" +
                " DELETE FROM [tbl_User] WHERE [Id] = @id;",
                userId);
        }

        /// <summary>
        /// Removes the computer with everything recorded on it.
        /// </summary>
        public void DeleteWorkstation(long workstationId)
        {
            // User time frames are found through tbl_WorkstationTimeFrame, so they must go before
            // it, and DeleteRecords runs rest last. Actions are removed before the workstation
            // time frames they point at.
            DeleteRecords("SELECT utf.[Id] FROM [tbl_UserTimeFrame] utf JOIN [tbl_WorkstationTimeFrame] wtf ON wtf.[Id] = utf.[WorkstationTimeFrameId] WHERE wtf.[WorkstationId] = @id",
                "DELETE FROM [tbl_WorkstationAction] WHERE [WorkStationTimeFrameId] IN (SELECT [Id] FROM [tbl_WorkstationTimeFrame] WHERE [WorkstationId] = @id);" +
                " DELETE FROM [tbl_WorkstationTimeFrame] WHERE [WorkstationId] = @id;" +
                " DELETE FROM [tbl_Workstation] WHERE [Id] = @id;",
                workstationId);
        }

        /// <summary>
        /// In one transaction: the records of the user time frames that userTimeFrames selects,
        /// those time frames, then the rest.
        /// </summary>
        private void DeleteRecords(string userTimeFrames, string rest, long id)
        {
            using (SQLiteConnection connection = Open())
            using (SQLiteTransaction transaction = connection.BeginTransaction())
            using (SQLiteCommand cmd = new SQLiteCommand(connection))
            {
                // All statements run in one command under one transaction. If any fails, Commit is
                // not reached and disposing the transaction rolls everything back.
                cmd.Transaction = transaction;
                // The single @id serves every statement, including those in rest.
                cmd.Parameters.AddWithValue("@id", id);
                // userTimeFrames is evaluated again in each statement, so the tbl_UserTimeFrame
                // delete must stay after every statement that uses it, because once it runs the
                // subquery selects nothing. Pause working types go before their pauses.
                cmd.CommandText =
                    "DELETE FROM [tbl_WebBrowsing] WHERE [UserTimeFrameId] IN (" + userTimeFrames + ");" +
                    " DELETE FROM [tbl_ForegroundApplication] WHERE [UserTimeFrameId] IN (" + userTimeFrames + ");" +
                    " DELETE FROM [tbl_PauseWorkingType] WHERE [PauseId] IN (SELECT [Id] FROM [tbl_Pause] WHERE [UserTimeFrameId] IN (" + userTimeFrames + "));" +
                    " DELETE FROM [tbl_Pause] WHERE [UserTimeFrameId] IN (" + userTimeFrames + ");" +
                    " DELETE FROM [tbl_UserLogging] WHERE [UserTimeFrameId] IN (" + userTimeFrames + ");" +
                    " DELETE FROM [tbl_UserTimeFrame] WHERE [Id] IN (" + userTimeFrames + ");" +
                    " " + rest;
                Log(cmd);
                cmd.ExecuteNonQuery();
                transaction.Commit();
            }
        }

        public List<ITopUserItem> GetTop5UsersForDomains(long webDomainId,
            DateTime from, DateTime to, TimeSpan fromTime, TimeSpan toTime, EDayOfWeek dayOfWeek, List<long> userIdList, List<long> workstationIdList)
        {
            return GetTop5Users("[tbl_WebBrowsing]", "[WebDomainId]", webDomainId, from, to, fromTime, toTime, dayOfWeek, userIdList, workstationIdList);
        }

        public List<ITopUserItem> GetTop5UsersForApplication(long applicationId,
            DateTime from, DateTime to, TimeSpan fromTime, TimeSpan toTime, EDayOfWeek dayOfWeek, List<long> userIdList, List<long> workstationIdList)
        {
            return GetTop5Users("[tbl_ForegroundApplication]", "[AppDescriptionId]", applicationId, from, to, fromTime, toTime, dayOfWeek, userIdList, workstationIdList);
        }

        private List<ITopUserItem> GetTop5Users(string table, string idColumn, long id,
            DateTime from, DateTime to, TimeSpan fromTime, TimeSpan toTime, EDayOfWeek dayOfWeek, List<long> userIdList, List<long> workstationIdList)
        {
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                // Equal durations are ordered by user id, so the same five come back on every
                // call. For applications the id is an AppDescriptionId.
                cmd.CommandText = "SELECT u.[Id], u.[Name], SUM(x.[Duration]) AS [Duration] FROM " + table + " x" +
                    " JOIN " + Selection(cmd, from, to, fromTime, toTime, dayOfWeek, userIdList, workstationIdList) + " sel ON sel.[Id] = x.[UserTimeFrameId]" +
                    " JOIN [tbl_User] u ON u.[Id] = sel.[UserId]" +
                    " WHERE x." + idColumn + " = @id GROUP BY u.[Id] ORDER BY [Duration] DESC, u.[Id] LIMIT 5";
                cmd.Parameters.AddWithValue("@id", id);
                return Read(cmd, r => (ITopUserItem)new TopUserItem
                {
                    UserId = r.GetInt64(0),
                    UserName = r.IsDBNull(1) ? null : r.GetString(1),
                    Duration = TimeSpan.FromSeconds(r.GetInt64(2))
                });
            }
        }

        #endregion

        /// <summary>
        /// All rows are loaded into the table before the connection closes, so the result needs no
        /// open connection.
        /// </summary>
        public DataTable ExecuteCommand(string cmdText)
        {
            using (SQLiteConnection connection = Open())
            using (SQLiteCommand cmd = new SQLiteCommand(cmdText, connection))
            {
                Log(cmd);
                DataTable table = new DataTable();
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    table.Load(reader);
                }
                return table;
            }
        }

        #region SQL helpers

        /// <summary>
        /// The user time frames of the window, as a subquery with the columns Id, UserId,
        /// DateTimeFrom and DateTimeTo; its values go into cmd's parameters.
        /// </summary>
        private static string Selection(SQLiteCommand cmd, DateTime from, DateTime to, TimeSpan fromTime, TimeSpan toTime, EDayOfWeek dayOfWeek, List<long> userIdList, List<long> workstationIdList)
        {
            // Dates are passed as yyyy-MM-dd text to compare with date(). BETWEEN includes both
            // ends.
            cmd.Parameters.AddWithValue("@fromDate", from.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            cmd.Parameters.AddWithValue("@toDate", to.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            cmd.Parameters.AddWithValue("@fromTime", TimeOfDay(fromTime));
            cmd.Parameters.AddWithValue("@toTime", TimeOfDay(toTime));
            // A set of day flags, where 0 selects no day. For Wednesday, strftime gives 3, (3 + 6)
            // % 7 = 2, so bit 4 must be set.
            cmd.Parameters.AddWithValue("@dayOfWeek", (int)dayOfWeek);
            // strftime('%w') counts from Sunday = 0; EDayOfWeek has Monday = 1 ... Sunday = 64.
            string sql = "(SELECT utf.[Id] AS [Id], utf.[UserId] AS [UserId], tf.[DateTimeFrom] AS [DateTimeFrom], tf.[DateTimeTo] AS [DateTimeTo]" +
                " FROM [tbl_UserTimeFrame] utf" +
                " JOIN [tbl_WorkstationTimeFrame] wtf ON wtf.[Id] = utf.[WorkstationTimeFrameId]" +
                " JOIN [tbl_TimeFrame] tf ON tf.[Id] = wtf.[TimeFrameId]" +
                " WHERE date(tf.[DateTimeFrom]) BETWEEN @fromDate AND @toDate" +
                " AND time(tf.[DateTimeFrom]) >= @fromTime AND time(tf.[DateTimeFrom]) < @toTime" +
                " AND (@dayOfWeek & (1 << ((CAST(strftime('%w', tf.[DateTimeFrom]) AS INTEGER) + 6) % 7))) <> 0";
            // A null list leaves the filter out. An empty list gives IN (), which SQLite treats as
            // false, so no record is selected.
            if (userIdList != null)
            {
                sql += " AND utf.[UserId] IN (" + ParameterList(cmd, "@user", userIdList) + ")";
            }
            if (workstationIdList != null)
            {
                sql += " AND wtf.[WorkstationId] IN (" + ParameterList(cmd, "@workstation", workstationIdList) + ")";
            }
            return sql + ")";
        }

        /// <summary>
        /// "hh:mm:ss" with the hours counted on, so that 24:00 ends the day after 23:59:59.
        /// </summary>
        private static string TimeOfDay(TimeSpan time)
        {
            // 8 h 30 min gives "08:30:00" and one day gives "24:00:00". The text is compared with
            // the output of time(), so two-digit hours are needed.
            return string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds);
        }

        private static string TypeList(SQLiteCommand cmd, ETypeFilter filter)
        {
            // With no flag set the list is empty, and no rows are returned.
            List<long> types = new List<long>();
            if ((filter & ETypeFilter.Allow) != 0) { types.Add((long)ERowType.Working); }
            if ((filter & ETypeFilter.Neutral) != 0) { types.Add((long)ERowType.Neutral); }
            if ((filter & ETypeFilter.Deny) != 0) { types.Add((long)ERowType.NonWorking); }
            return ParameterList(cmd, "@type", types);
        }

        private static string ParameterList(SQLiteCommand cmd, string prefix, IEnumerable<long> values)
        {
            List<string> names = new List<string>();
            foreach (long value in values)
            {
                // Names are numbered per prefix, such as @user0 and @user1, so several lists can
                // share one command.
                string name = prefix + names.Count;
                cmd.Parameters.AddWithValue(name, value);
                names.Add(name);
            }
            return string.Join(", ", names);
        }

        /// <summary>
        /// One row more than top is read, to tell whether a next page exists.
        /// </summary>
        private static string OrderAndPage(SQLiteCommand cmd, string column, EOrder ascDesc, int top, int offset)
        {
            cmd.Parameters.AddWithValue("@limit", top + 1);
            cmd.Parameters.AddWithValue("@offset", offset);
            string direction = ascDesc == EOrder.Desc ? " DESC" : " ASC";
            // The first output column breaks ties in the same direction, so rows with equal sort
            // values keep one order across pages. The column always comes from the fixed arrays
            // above.
            return " ORDER BY " + column + direction + ", 1" + direction + " LIMIT @limit OFFSET @offset";
        }

        private SQLiteConnection Open()
        {
            SQLiteConnection connection = new SQLiteConnection(_connectionString);
            connection.Open();
            return connection;
        }

        private void Log(SQLiteCommand cmd)
        {
            // Without a Logger nothing is written.
            if (Logger != null)
            {
                Logger.Write(cmd.CommandText);
            }
        }

        private List<T> Read<T>(SQLiteCommand cmd, Func<SQLiteDataReader, T> read)
        {
            using (SQLiteConnection connection = Open())
            {
                // The command is pointed at a fresh connection on each call, so one command can
                // run twice, as in SetType.
                cmd.Connection = connection;
                Log(cmd);
                List<T> result = new List<T>();
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Add(read(reader));
                    }
                }
                return result;
            }
        }

        private int Execute(SQLiteCommand cmd)
        {
            using (SQLiteConnection connection = Open())
            {
                cmd.Connection = connection;
                Log(cmd);
                return cmd.ExecuteNonQuery();
            }
        }

        #endregion
    }
}

/*
 * Declares the sort and type-filter options and the contract for a data source that serves paged,
 * filtered and ordered web, application and pause results, chart series, user and computer lists
 * and top-five user lists. The same date, time-of-day, weekday, user and workstation arguments
 * recur across most query methods. Other members change stored data: they set a domain's or
 * application's type, update web categories, delete users or workstations, or run raw command
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Talderia.Dorsavan.Interfaces;
using Talderia.Dorsavan.Data;

namespace Talderia.Dorsavan.DataLayer
{
    public enum EOrder 
    {
        Asc, Desc
    }

    public enum EOrderWebByColumn
    {
        Type,
        Domain,
        Duration
    }

    public enum EOrderAppByColumn
    {
        Type,
        Application,
        Duration
    }

    public enum EOrderPauseByColumn
    {
        Interval,
        Duration
    }

    /// <summary>
    /// Each named value is a separate bit, so filters combine: Allow | Deny is 5, and All is 7.
    /// </summary>
    [Flags]
    public enum ETypeFilter
    {
        None = 0,
        Allow = 1,
        Neutral = 2,
        Deny = 4,
        All = Allow | Neutral | Deny
    }

    public interface IDataProvider
    {
        Logger Logger { get; set; }

        GetWebResult GetWeb(int top, int offset, string searchText,
            DateTime from, DateTime to, TimeSpan fromTime, TimeSpan toTime, EDayOfWeek dayOfWeek,
            ETypeFilter filter, List<Int64> userIdList, List<Int64> workstationIdList, EOrderWebByColumn orderByColumn, EOrder ascDesc);

        /// <summary>
        /// Takes the same arguments as GetWeb; only the order-by enum differs.
        /// </summary>
        GetApplicationResult GetApplication(int top, int offset, string searchText,
            DateTime from, DateTime to, TimeSpan fromTime, TimeSpan toTime, EDayOfWeek dayOfWeek,
            ETypeFilter filter, List<Int64> userIdList, List<Int64> workstationIdList, EOrderAppByColumn orderByColumn, EOrder ascDesc);

        /// <summary>
        /// Unlike GetWeb and GetApplication, this takes no search text and no type filter.
        /// </summary>
        GetPauseResult GetPause(int top, int offset, DateTime from, DateTime to, TimeSpan fromTime, TimeSpan toTime, EDayOfWeek dayOfWeek, List<
            Int64> userIdList, List<Int64> workstationIdList, EOrderPauseByColumn orderByColumn, EOrder ascDesc);

        /// <summary>
        /// Takes an ERowType, while queries filter by ETypeFilter flags.
        /// </summary>
        void SetDomainType(Int64 id, ERowType rowType);
        void SetApplicationType(Int64 id, ERowType rowType);
        RawData GetChartSeries(DateTime from, DateTime to, TimeSpan fromTime, TimeSpan toTime, EDayOfWeek dayOfWeek, List<Int64> userIdList, List<Int64> workstationIdList, ESelectedInterval interval);
        List<User> GetUsers();
        List<Computer> GetComputers();
        /// <summary>
        /// Accepts arbitrary command text and returns its rows as a DataTable.
        /// </summary>
        DataTable ExecuteCommand(string cmdText);
        void DeleteUser(long userId);
        void DeleteWorkstation(long workstationId);
        List<ITopUserItem> GetTop5UsersForDomains(long webDomainId,
            DateTime from, DateTime to, TimeSpan fromTime, TimeSpan toTime, EDayOfWeek dayOfWeek, List<long> userIdList, List<long> workstationIdList);

        List<ITopUserItem> GetTop5UsersForApplication(long applicationId,
            DateTime from, DateTime to, TimeSpan fromTime, TimeSpan toTime, EDayOfWeek dayOfWeek, List<long> userIdList, List<long> workstationIdList);

        RuleResult GetStatistics();
        List<WebCategory> LoadWebCategories();
        void UpdateWebCategory(long categoryId, ERowType type);
    }
}

using System;
using NHibernate;
using NHibernate.Criterion;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider.Providers
{
    /// <summary>
    /// query and save to db for one entity of WaDb, on the session bound to the current context
    /// </summary>
    public class WaDbEntityProvider<T> where T : class, new()
    {
        private ISessionFactoryProvider _sessionFactoryProvider;

        internal WaDbEntityProvider(ISessionFactoryProvider sessionFactoryProvider)
        {
            _sessionFactoryProvider = sessionFactoryProvider;
        }

        /// <summary>
        /// The row whose columns equal the given values (pairs of property name and value), or null.
        /// </summary>
        protected T Find(params object[] namesAndValues)
        {
            var criteria = _sessionFactoryProvider.SessionFactory.GetCurrentSession().CreateCriteria(typeof(T));
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                string name = (string)namesAndValues[i];
                object value = namesAndValues[i + 1];
                criteria.Add(value == null ? Restrictions.IsNull(name) : Restrictions.Eq(name, value));
            }
            return criteria.SetMaxResults(1).UniqueResult<T>();
        }

        /// <summary>
        /// The row whose columns equal the given values; a new row with these values when there is none.
        /// </summary>
        protected T GetOrCreate(params object[] namesAndValues)
        {
            T item = Find(namesAndValues);
            if (item == null)
            {
                item = new T();
                var metadata = _sessionFactoryProvider.SessionFactory.GetClassMetadata(typeof(T));
                for (int i = 0; i < namesAndValues.Length; i += 2)
                {
                    metadata.SetPropertyValue(item, (string)namesAndValues[i], namesAndValues[i + 1]);
                }
                Save(item);
            }
            return item;
        }

        /// <summary>
        /// Save or update to db with the current session; a new row is inserted at once (identity ids).
        /// </summary>
        public void Save(T entity)
        {
            if (entity == null) { throw new ArgumentNullException("entity"); }
            this.Save(entity, _sessionFactoryProvider.SessionFactory.GetCurrentSession());
        }

        public void Save(T entity, ISession session)
        {
            if (entity == null) { throw new ArgumentNullException("entity"); }
            if (session == null) { throw new ArgumentNullException("session"); }
            session.SaveOrUpdate(entity);
        }
    }

    /// <summary>
    /// Name-lookup tables (Id, Name).
    /// </summary>
    public class WaDbNameProvider<T> : WaDbEntityProvider<T> where T : class, new()
    {
        internal WaDbNameProvider(ISessionFactoryProvider sessionFactoryProvider) : base(sessionFactoryProvider) { }

        public T FindByName(string name) { return Find("Name", name); }

        public T GetItemByName(string name) { return GetOrCreate("Name", name); }
    }

    public class WaDbWorkstationProvider : WaDbEntityProvider<WaDbWorkstation>
    {
        internal WaDbWorkstationProvider(ISessionFactoryProvider sessionFactoryProvider) : base(sessionFactoryProvider) { }

        public WaDbWorkstation FindByCode(string workstationCode) { return Find("WorkstationCode", workstationCode); }
    }

    public class WaDbTimeFrameProvider : WaDbEntityProvider<WaDbTimeFrame>
    {
        internal WaDbTimeFrameProvider(ISessionFactoryProvider sessionFactoryProvider) : base(sessionFactoryProvider) { }

        public WaDbTimeFrame GetTimeFrame(DateTime from, DateTime to) { return GetOrCreate("DateTimeFrom", from, "DateTimeTo", to); }
    }

    public class WaDbWorkstationTimeFrameProvider : WaDbEntityProvider<WaDbWorkstationTimeFrame>
    {
        internal WaDbWorkstationTimeFrameProvider(ISessionFactoryProvider sessionFactoryProvider) : base(sessionFactoryProvider) { }

        public WaDbWorkstationTimeFrame GetByIDs(int workstationId, int timeFrameId)
        {
            return GetOrCreate("WorkstationId", workstationId, "TimeFrameId", timeFrameId);
        }
    }

    public class WaDbUserProvider : WaDbEntityProvider<WaDbUser>
    {
        internal WaDbUserProvider(ISessionFactoryProvider sessionFactoryProvider) : base(sessionFactoryProvider) { }

        public WaDbUser FindBySidAndName(string sid, string name) { return Find("Sid", sid, "Name", name); }
    }

    public class WaDbPauseProvider : WaDbEntityProvider<WaDbPause>
    {
        internal WaDbPauseProvider(ISessionFactoryProvider sessionFactoryProvider) : base(sessionFactoryProvider) { }

        public WaDbPause GetItemByValues(int userTimeFrameId, int duration)
        {
            return GetOrCreate("UserTimeFrameId", userTimeFrameId, "Duration", duration);
        }
    }

    public class WaDbForegroundApplicationProvider : WaDbEntityProvider<WaDbForegroundApplication>
    {
        internal WaDbForegroundApplicationProvider(ISessionFactoryProvider sessionFactoryProvider) : base(sessionFactoryProvider) { }

        public WaDbForegroundApplication GetByValues(int userTimeFrameId, int driveNameId, int directoryId, int applicationId,
                                                     int appProductNameId, int appDescriptionId, int appCopyrightId)
        {
            return GetOrCreate("UserTimeFrameId", userTimeFrameId, "DriveNameId", driveNameId, "DirectoryId", directoryId,
                               "ApplicationId", applicationId, "AppProductNameId", appProductNameId,
                               "AppDescriptionId", appDescriptionId, "AppCopyrightId", appCopyrightId);
        }
    }

    public class WaDbWebBrowsingProvider : WaDbEntityProvider<WaDbWebBrowsing>
    {
        internal WaDbWebBrowsingProvider(ISessionFactoryProvider sessionFactoryProvider) : base(sessionFactoryProvider) { }

        public WaDbWebBrowsing GetByValues(int userTimeFrameId, int browserId, int webDomainId, int protocolId, int locationId, int ipAddressId)
        {
            return GetOrCreate("UserTimeFrameId", userTimeFrameId, "BrowserId", browserId, "WebDomainId", webDomainId,
                               "ProtocolId", protocolId, "LocationId", locationId, "IpAddressId", ipAddressId);
        }
    }

    public class WaDbUserLoggingProvider : WaDbEntityProvider<WaDbUserLogging>
    {
        internal WaDbUserLoggingProvider(ISessionFactoryProvider sessionFactoryProvider) : base(sessionFactoryProvider) { }

        public WaDbUserLogging GetItemByValues(int userTimeFrameId, int loggingActionId, int remoteId, DateTime time)
        {
            return GetOrCreate("UserTimeFrameId", userTimeFrameId, "LoggingActionId", loggingActionId, "RemoteId", remoteId, "Time", time);
        }
    }

    public class WaDbWorkstationActionProvider : WaDbEntityProvider<WaDbWorkstationAction>
    {
        internal WaDbWorkstationActionProvider(ISessionFactoryProvider sessionFactoryProvider) : base(sessionFactoryProvider) { }

        public WaDbWorkstationAction GetItemByValues(int workstationTimeFrameId, int powerActionId, DateTime time)
        {
            return GetOrCreate("WorkStationTimeFrameId", workstationTimeFrameId, "PowerUpActionId", powerActionId, "Time", time);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider.Providers
{
    /// <summary>
    /// query and save to db from domain WaDbWebDomainWorkingType
    /// </summary>
    public class WaDbWebDomainWorkingTypeProvider
    {
        private ISessionFactoryProvider _sessionFactoryProvider;

        internal WaDbWebDomainWorkingTypeProvider(ISessionFactoryProvider sessionFactoryProvider)
        {
            _sessionFactoryProvider = sessionFactoryProvider;
        }

        /// <summary>
        /// find from db with a internal session by Id of a generic table
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentOutOfRangeException">id must not be negative</exception>
        public WaDbWebDomainWorkingType FindById(int id)
        {
            // Zero is accepted; only negative ids are rejected before any query runs.
            if (id < 0) { throw new ArgumentOutOfRangeException("id"); }
            var session = _sessionFactoryProvider.SessionFactory.GetCurrentSession();

            // SingleOrDefault returns null when no row has this id, and throws if more than one
            // row matches.
            return session.QueryOver<WaDbWebDomainWorkingType>().Where(x => x.Id == id).SingleOrDefault<WaDbWebDomainWorkingType>();
        }
        /// <summary>
        /// find from db with a internal session
        /// </summary>
        /// <returns></returns>
        public IList<WaDbWebDomainWorkingType> FindAll()
        {
            var session = _sessionFactoryProvider.SessionFactory.GetCurrentSession();

            // Loads every row of the table with no filter or paging, so the list grows with the
            // table; an empty table gives an empty list.
            return session.CreateCriteria(typeof(WaDbWebDomainWorkingType)).List<WaDbWebDomainWorkingType>();
        }

        /// <summary>
        /// Save or update to db with a internal session. can't transaction support
        /// </summary>
        /// <param name="dbWebDomainWorkingType"></param>
        public void Save(WaDbWebDomainWorkingType dbWebDomainWorkingType)
        {
            if (dbWebDomainWorkingType == null) { throw new ArgumentNullException("dbWebDomain"); }

            // Uses the session bound to the current context, so the save joins any transaction
            // already open on it rather than starting its own.
            this.Save(dbWebDomainWorkingType, _sessionFactoryProvider.SessionFactory.GetCurrentSession());
        }
        /// <summary>
        /// Save or update to db with a session. support transaction by seesion
        /// </summary>
        /// <param name="dbWebDomainWorkingType"></param>
        /// <param name="session"></param>
        public void Save(WaDbWebDomainWorkingType dbWebDomainWorkingType, ISession session)
        {
            if (dbWebDomainWorkingType == null) { throw new ArgumentNullException("dbWebDomain"); }
            if (session == null) { throw new ArgumentNullException("session"); }

            // Nothing is flushed or committed here; the caller owning the session decides when the
            // change is written.
            session.SaveOrUpdate(dbWebDomainWorkingType);
        }
    }
}

using System;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider.Providers
{
    /// <summary>
    /// query and save to db from domain WaDbWebDomainWebCategoryDomain
    /// </summary>
    public class WaDbWebDomainWebCategoryDomainProvider
    {
        private ISessionFactoryProvider _sessionFactoryProvider;

        /// <summary>
        /// Internal so only this assembly can create providers with a session factory.
        /// </summary>
        internal WaDbWebDomainWebCategoryDomainProvider(ISessionFactoryProvider sessionFactoryProvider)
        {
            _sessionFactoryProvider = sessionFactoryProvider;
        }
        /// <summary>
        /// Save or update to db with a internal session. can't transaction support
        /// </summary>
        /// <param name="waDbWebDomainWebCategory"></param>
        public void Save(WaDbWebDomainWebCategoryDomain waDbWebDomainWebCategory)
        {
            if (waDbWebDomainWebCategory == null) { throw new ArgumentNullException("waDbWebDomainWebCategory"); }

            // GetCurrentSession needs a current-session context bound by the caller's setup; this
            // overload joins whatever transaction that session already has.
            this.Save(waDbWebDomainWebCategory, _sessionFactoryProvider.SessionFactory.GetCurrentSession());
        }
        /// <summary>
        /// Save or update to db with a session. support transaction by seesion
        /// </summary>
        /// <param name="waDbWebDomainWebCategory"></param>
        /// <param name="session"></param>
        public void Save(WaDbWebDomainWebCategoryDomain waDbWebDomainWebCategory, ISession session)
        {
            if (waDbWebDomainWebCategory == null) { throw new ArgumentNullException("waDbWebDomainWebCategory"); }
            if (session == null) { throw new ArgumentNullException("session"); }

            // SaveOrUpdate inserts or updates by the entity's id; the write may not reach the
            // database until the session flushes.
            session.SaveOrUpdate(waDbWebDomainWebCategory);
        }
    }
}

/*
 * Reads and saves DbAppDataEvent rows through the shared session factory. Methods without a
 * session argument use the factory's current session, which must already be bound to the calling
 * thread. The Save overload that takes a session lets a caller pass its own. No method here opens
 * a transaction or flushes, so whoever owns the session decides when changes are written.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Dorsavan.AppDbProvider.Entities;

using NHibernate;
using NHibernate.Linq;

namespace Dorsavan.AppDbProvider.Providers
{
    public class AppDataEventProvider : AbstractProvider<DbAppDataEvent>
    {
        private ISessionFactory _sessionFactory;

        internal AppDataEventProvider(ISessionFactory sessionFactory)
        {
            _sessionFactory = sessionFactory;
        }

        public DbAppDataEvent FindById(int id)
        {
            // Negative ids are refused. Zero passes and returns null when no row has that id.
            if (id < 0)
            {
                throw new ArgumentOutOfRangeException("id");
            }

            var session = _sessionFactory.GetCurrentSession();
            // SingleOrDefault returns null when no row matches.
            return session.QueryOver<DbAppDataEvent>().Where(x => x.Id == id).SingleOrDefault();
        }

        public IList<DbAppDataEvent> FindAll()
        {
            var session = _sessionFactory.GetCurrentSession();
            // An unfiltered criteria query, so every row is loaded with no paging.
            return session.CreateCriteria(typeof(DbAppDataEvent))
                                      .List<DbAppDataEvent>();

        }

        public void Save(DbAppDataEvent appDataEvent)
        {
            if (appDataEvent == null)
            {
                throw new ArgumentNullException("appDataEvent");
            }
            // Validates first, then delegates to the overload that takes a session, passing the
            // current one.
            this.Save(appDataEvent, _sessionFactory.GetCurrentSession());
        }

        public void Save(DbAppDataEvent appDataEvent, ISession session)
        {
            if (appDataEvent == null)
            {
                throw new ArgumentNullException("appDataEvent");
            }
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }
            // SaveOrUpdate inserts or updates, depending on whether NHibernate treats the object
            // as new.
            session.SaveOrUpdate(appDataEvent);
        }
    }
}

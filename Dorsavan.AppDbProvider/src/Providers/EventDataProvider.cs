/*
 * Reads and saves DbEvent rows. Each operation has two overloads. One takes the thread's current
 * session from the shared factory; the other takes an explicit session. The first validates its
 * argument and calls the second, which validates again and does the work. Ids are assigned by the
 * caller for this entity, so saving a new event stores the id that was set in its constructor.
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
    public class EventDataProvider : AbstractProvider<DbEvent>
    {
        private ISessionFactory _sessionFactory;

        internal EventDataProvider(ISessionFactory sessionFactory)
        {
            _sessionFactory = sessionFactory;
        }

        public DbEvent FindById(int id)
        {
            // Checking here makes a bad id fail before GetCurrentSession is called, which throws
            // if no session is bound to the thread.
            if (id < 0)
            {
                throw new ArgumentOutOfRangeException("id");
            }

            return FindById(id, _sessionFactory.GetCurrentSession());
        }


        public DbEvent FindById(int id, ISession session)
        {
            if (id < 0)
            {
                throw new ArgumentOutOfRangeException("id");
            }

            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            // Returns null when no event has this id.
            return session.QueryOver<DbEvent>().Where(x => x.Id == id).SingleOrDefault();
        }

        public IList<DbEvent> FindAll()
        {
            var session = _sessionFactory.GetCurrentSession();
            // Loads every event, with no filter or paging.
            return session.CreateCriteria(typeof(DbEvent))
                                      .List<DbEvent>();

        }

        public void Save(DbEvent @event)
        {
            if (@event == null)
            {
                throw new ArgumentNullException("@event");
            }
            Save(@event, _sessionFactory.GetCurrentSession());
        }

        public void Save(DbEvent @event, ISession session)
        {
            if (@event == null)
            {
                throw new ArgumentNullException("@event");
            }

            if (session == null)
            {
                throw new ArgumentNullException("session");
            }
            // Nothing is committed here; whoever owns the session controls the transaction.
            session.SaveOrUpdate(@event);
        }
    }
}

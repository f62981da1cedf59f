/*
 * Reads and saves DbWorkstation rows, looking them up by database id, by GUID code, or all at
 * once. Like the other providers, it uses the shared factory's thread-bound current session unless
 * a session is passed to Save. It neither begins transactions nor flushes.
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
    public class WorkstationDataProvider : AbstractProvider<DbWorkstation>
    {
        private ISessionFactory _sessionFactory;

        internal WorkstationDataProvider(ISessionFactory sessionFactory)
        {
            _sessionFactory = sessionFactory;
        }

        public DbWorkstation FindById(int id)
        {
            // Zero is accepted; only negative ids throw.
            if (id < 0)
            {
                throw new ArgumentOutOfRangeException("id");
            }

            var session = _sessionFactory.GetCurrentSession();
            return session.QueryOver<DbWorkstation>().Where(x => x.Id == id).SingleOrDefault();
        }

        /// <summary>
        /// The code is not checked, so Guid.Empty is queried like any other value.
        /// </summary>
        public DbWorkstation FindByCode(Guid code)
        {
            var session = _sessionFactory.GetCurrentSession();
            // SingleOrDefault returns null when there is no match. It throws if more than one row
            // carries the same code, because it requires a unique result.
            return session.QueryOver<DbWorkstation>().Where(x => x.WorkstationCode == code).SingleOrDefault();
        }

        public IList<DbWorkstation> FindAll()
        {
            var session = _sessionFactory.GetCurrentSession();
            // Returns every workstation, with no filter or paging.
            return session.CreateCriteria(typeof(DbWorkstation))
                                      .List<DbWorkstation>();

        }

        public void Save(DbWorkstation workstation)
        {
            if (workstation == null)
            {
                throw new ArgumentNullException("workstation");
            }
            // Validates first, then delegates to the overload that takes a session, passing the
            // current one.
            this.Save(workstation, _sessionFactory.GetCurrentSession());
        }

        public void Save(DbWorkstation workstation, ISession session)
        {
            if (workstation == null)
            {
                throw new ArgumentNullException("workstation");
            }
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }
            // SaveOrUpdate inserts an object that NHibernate sees as new; otherwise it updates the
            // row with that Id.
            session.SaveOrUpdate(workstation);
        }
    }
}

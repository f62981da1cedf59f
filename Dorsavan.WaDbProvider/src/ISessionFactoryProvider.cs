using NHibernate;

namespace Dorsavan.WaDbProvider
{
    /// <summary>
    /// Provide a nhibernate session factory that can handle the all execute query
    /// </summary>
    internal interface ISessionFactoryProvider
    {
        /// <summary>
        /// nhibernate session factory with database configuration
        /// </summary>
        /// <remarks>
        /// used in all execute query to create nhibernate session and support Hql(quer nothing from db)
        /// </remarks>
        ISessionFactory SessionFactory { get; }
    }
}

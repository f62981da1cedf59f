/*
 * Empty generic base that each entity provider derives from, passing its own entity type.
 */
using NHibernate;
using NHibernate.Linq;

namespace Dorsavan.AppDbProvider.Providers
{
    public abstract class AbstractProvider<T>
    {
        protected AbstractProvider()
        {
        }
    }
}

/*
 * Base for criteria; subclasses implement Meet to accept or reject an entity.
 */
namespace Dorsavan.DataManager
{
    public abstract class Criteria<T> : ICriteria<T>
    {
        public abstract bool Meet(T entity);
    }
}

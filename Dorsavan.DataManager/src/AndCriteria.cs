using System.Collections.Generic;
using System.Linq;

namespace Dorsavan.DataManager
{
    /// <summary>
    /// Accepts only if all internal criteria passed.
    /// Example usage: new AndCriteria(criteria1, criteria2, criteria3, ...);
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class AndCriteria<T> : Criteria<T>
    {
        public List<ICriteria<T>> Criterias
        {
            get { return _criterias; }
        }
        private List<ICriteria<T>> _criterias = new List<ICriteria<T>>();

        /// <summary>
        /// With no arguments the list is empty and All makes Meet always return true.
        /// </summary>
        public AndCriteria(params ICriteria<T>[] criterias)
        {
            _criterias = criterias.ToList();
        }

        public override bool Meet(T entity)
        {
            // All stops at the first criterion that fails, so later ones are not evaluated.
            return _criterias.All((c) => c.Meet(entity));
        }
    }
}

/*
 * Combines criteria with logical OR: an entity meets this criteria when at least one inner
 * criterion accepts it.
 */
namespace Dorsavan.DataManager {
    
    using System.Linq;
    using System.Collections.Generic;
    
    public class OrCriteria<T> : Criteria<T> {
        private List<ICriteria<T>> _criterias = new List<ICriteria<T>>();
        public List<ICriteria<T>> Criterias {
            get { 
                return _criterias; 
            }
        }        
            
        public OrCriteria(params ICriteria<T>[] criterias) {
            _criterias = criterias.ToList();
        }
        public override bool Meet(T entity) {
            // Any stops at the first match, so later criteria are not evaluated; with an empty
            // list the result is false.
            return _criterias.Any(c => c.Meet(entity));
        }
    }
}

/*
 * Wraps a Func<T, bool> as a Criteria<T>, so Meet returns whatever the delegate returns for that
 * entity.
 */
namespace Dorsavan.DataManager {
    using System;
    
    internal class DelegateCriteria<T> : Criteria<T> {
        private Func<T, bool> Delegate { get; set; }
        
        public DelegateCriteria(Func<T, bool> deleg) {
            Delegate = deleg;
        }
        
        public override bool Meet(T entity) {
            return Delegate(entity);
        }
    }    
}

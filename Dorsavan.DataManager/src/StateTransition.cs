/*
 * Describes one edge of a state machine, from a source state to a destination state. The edge
 * applies only for a fixed set of event ids. Optional handlers run when the event is processed.
 */
namespace Dorsavan.DataManager {
    using System;
    using System.Collections.Generic;
    using Dorsavan.AppEvents;
    
    internal class StateTransition {
        private HashSet<int> _events;
        public int SourceState { get; private set; }
        public int DestinationState { get; private set; }
        
        public event Action<AppEvent> Delegates;
        
        public StateTransition(int sourceState, int destinationState, IEnumerable<int> events, Action<AppEvent> delegates) {
            if (events == null) {
                throw new ArgumentNullException("events");
            }
            SourceState = sourceState;
            DestinationState = destinationState;
            // Copying the ids into a set merges duplicates and gives constant-time lookups in
            // IsPossible.
            _events = new HashSet<int>(events);
            if (delegates != null) {
                Delegates += delegates;
            }
        }
        public virtual bool IsPossible(int sourceState, AppEvent appEvent) {
            return SourceState == sourceState && _events.Contains(appEvent.Id);
        }
        public virtual void ProcessEvent(AppEvent appEvent) {
            // Reading into a local first means the handler cannot become null between the check
            // and the call.
            Action<AppEvent> handler = Delegates;
            if (handler != null) {
                handler(appEvent);
            }
        }
    }
}

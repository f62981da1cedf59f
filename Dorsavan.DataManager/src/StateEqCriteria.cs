/*
 * Criteria that ignore the event and test a unit's state: StateEqCriteria compares State, while
 * IncrementalEqCriteria compares the raw entry count instead.
 */
using Dorsavan.AppEvents;

namespace Dorsavan.DataManager
{
    internal class StateEqCriteria : Criteria<AppEvent>
    {
        protected StateUnit _unit;
        protected int _state;

        public StateEqCriteria(StateUnit unit, int state)
        {
            _unit = unit;
            _state = state;
        }
        public override bool Meet(AppEvent appEvent)
        {
            return _unit.State == _state;
        }
    }


    internal class IncrementalEqCriteria : StateEqCriteria
    {
        protected IncrementalStateUnit _incrementalUnit;

        public IncrementalEqCriteria(IncrementalStateUnit unit, int state)
            : base(unit, state)
        {
            _incrementalUnit = unit;
        }
        /// <summary>
        /// So a state of 1 matches exactly one open entry, not two or more, even though State is In
        /// for both.
        /// </summary>
        public override bool Meet(AppEvent appEvent)
        {
            return _incrementalUnit.IncrementalState == _state;
        }
    }
}

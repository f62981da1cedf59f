/*
 * State machine whose transitions are grouped by source state. For each event, the current state's
 * list is searched in insertion order for the first transition that reports itself possible.
 * ProcessTransition hands the event to that transition without moving, while FinishTransition
 * moves State to its destination. Each call repeats the lookup.
 */
using System.Collections.Generic;
using Dorsavan.AppEvents;

namespace Dorsavan.DataManager
{
    /// <summary>
    /// Unit in general state machine for tracking rules
    /// </summary>
    internal class StateUnit : IStateUnit
    {
        public virtual int State { get; protected set; }
        protected Dictionary<int, List<StateTransition>> _transitions = new Dictionary<int, List<StateTransition>>();

        public StateUnit()
            : this(0)
        { }

        public StateUnit(int entryState)
        {
            State = entryState;
        }
        public virtual void ProcessTransition(AppEvent appEvent)
        {
            StateTransition transition = GetPossibleTransition(appEvent);
            if (transition == null)
                return;

            transition.ProcessEvent(appEvent);
        }
        public virtual void FinishTransition(AppEvent appEvent)
        {
            StateTransition transition = GetPossibleTransition(appEvent);
            if (transition == null)
                return;
            WriteLog("FinishTransition() state change; event", appEvent.Id);
            State = transition.DestinationState;
        }
        public void AddTransition(StateTransition transition)
        {
            // A list is created on first use for each source state, and duplicate transitions are
            // kept.
            if (!_transitions.ContainsKey(transition.SourceState))
            {
                _transitions[transition.SourceState] = new List<StateTransition>();
            }

            _transitions[transition.SourceState].Add(transition);
        }

        /// <summary>
        /// Returns null when the licence gate fails, which without a valid licence happens on
        /// nearly every call, or when the current state has no transitions.
        /// </summary>
        protected StateTransition GetPossibleTransition(AppEvent appEvent)
        {
            if (!Licence.LicenceChecker.IsRandomValid())
                return null;

            if (!_transitions.ContainsKey(State))
                return null;

            return _transitions[State].Find((item) => item.IsPossible(State, appEvent));
        }

        public void WriteLog(params object[] objParams)
        {
            Constants.LogUtils.WriteLog(this.GetType().Name, objParams);
        }
    }
}

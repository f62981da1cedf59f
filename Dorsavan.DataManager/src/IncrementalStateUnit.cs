/*
 * Two-state unit that counts nested entries. Each transition into In adds one, each transition
 * into Out removes one down to a floor of zero, and State reports In while the count is positive.
 */
using Dorsavan.AppEvents;

namespace Dorsavan.DataManager
{
    internal class IncrementalStateUnit : IntervalStateUnit
    {
        /// <summary>
        /// Inner state counter
        /// </summary>
        public int IncrementalState { get; protected set; }

        public override int State
        {
            get { return IncrementalState > 0 ? (int)States.In : (int)States.Out; }
        }

        public IncrementalStateUnit()
            : this((int)States.Out)
        { }

        /// <summary>
        /// The entry state is used as the starting count, so passing In starts with one open entry.
        /// </summary>
        public IncrementalStateUnit(int entryState)
        {
            IncrementalState = entryState;
        }

        /// <summary>
        /// Executed when event process transit from source to alternative state
        /// </summary>
        /// <param name="appEvent"></param>
        public override void FinishTransition(AppEvent appEvent)
        {
            StateTransition transition = GetPossibleTransition(appEvent);
            if (transition == null)
                return;

            // Example: In, In, Out leaves a count of 1, so State stays In; a further Out gives 0
            // (Out), and more Outs keep it at 0.
            if (transition.DestinationState == (int)States.In)
            {
                WriteLog("FinishTransition() interval increment; event", appEvent.Id);
                IncrementalState++;
            }
            else if (transition.DestinationState == (int)States.Out)
            {
                WriteLog("FinishTransition() interval decrement; event", appEvent.Id);

                //decrement of 0 is 0  ;)
                if (IncrementalState > 0)
                    IncrementalState--;
            }
        }
    }
}

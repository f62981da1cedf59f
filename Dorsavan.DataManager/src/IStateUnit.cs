using Dorsavan.AppEvents;

namespace Dorsavan.DataManager
{
    /// <summary>
    /// A unit of the state machine: each event is first processed, then the transition finished.
    /// </summary>
    internal interface IStateUnit
    {
        int State { get; }
        void ProcessTransition(AppEvent appEvent);
        void FinishTransition(AppEvent appEvent);
    }
}

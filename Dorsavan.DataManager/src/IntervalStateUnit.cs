namespace Dorsavan.DataManager
{
    /// <summary>
    /// Units in this kind of state machine have only two states: IN and OUT
    /// </summary>
    internal class IntervalStateUnit : StateUnit
    {
        /// <summary>
        /// Out is 0 so a default-constructed unit starts outside the interval.
        /// </summary>
        public enum States
        {
            Out = 0,
            In = 1
        }

        public IntervalStateUnit()
            : this((int)States.Out)
        { }

        public IntervalStateUnit(int entryState) : base(entryState)
        { }
    }
}

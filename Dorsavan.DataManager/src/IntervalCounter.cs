/*
 * Base for open/close counters: Start stores the opening event in _startEvent for a later End,
 * which subclasses implement to measure against it. Logging goes through LogUtils, tagged with the
 * runtime type name.
 */
using Dorsavan.AppEvents;

namespace Dorsavan.DataManager
{
    /// <summary>
    /// Counter based on open/close mechanism
    /// </summary>
    abstract class IntervalCounter : IIntervalCounter
    {
        protected AppEvent _startEvent;
        public abstract void End(AppEvent appEvent);

        protected IntervalCounter()
        { }
        public virtual void Start(AppEvent appEvent)
        {
            WriteLog("Start() interval", appEvent.Id, "time", appEvent.GetPropertyDateTime("Time"));
            _startEvent = appEvent;
        }

        public void WriteLog(params object[] objParams)
        {
            Constants.LogUtils.WriteLog(this.GetType().Name, objParams);
        }
    }
}

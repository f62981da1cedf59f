/*
 * Measures an interval as the difference between the Time properties of the end event and the
 * stored start event, each rounded to one-second granularity first. Start must have run before
 * End.
 */
using System;
using Dorsavan.AppEvents;
using Dorsavan.Constants;

namespace Dorsavan.DataManager
{
    abstract class TimeCounter : IntervalCounter
    {
        public TimeSpan Duration { get; protected set; }

        protected TimeCounter()
            : base()
        { }
        public override void End(AppEvent appEvent)
        {
            //Rounding to seconds
            DateTime startTime = _startEvent.GetPropertyDateTime("Time");
            DateTime endTime = appEvent.GetPropertyDateTime("Time");
            // Each timestamp is rounded separately, before the subtraction.
            Duration = endTime.Round(new TimeSpan(0, 0, 1)) - startTime.Round(new TimeSpan(0, 0, 1));

            WriteLog("End() count interval", (_startEvent == null) ? "<null>" : _startEvent.Id.ToString(), "id", appEvent.Id,
                "times", startTime, endTime);
            WriteLog("End() duration", Duration.TotalSeconds);
        }
    }
}

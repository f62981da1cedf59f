/*
 * Accepts an event when the web unit finds a web entry by the event's process id and process name,
 * that is, when GetWebByPid returns non-null.
 */
using Dorsavan.AppEvents;

namespace Dorsavan.DataManager
{
    internal class WebInEventCriteria : Criteria<AppEvent>
    {
        private WebStateUnit _unit;

        public WebInEventCriteria(WebStateUnit unit)
        {
            _unit = unit;
        }
        public override bool Meet(AppEvent appEvent)
        {
            string procId = appEvent.GetPropertyValue("Cp.ProcId");
            string procName = appEvent.GetPropertyValue("Cp.ProcName");

            AppEvent webByPid = _unit.GetWebByPid(procId, procName);
            return (webByPid != null);
        }
    }
}

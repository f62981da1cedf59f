using Dorsavan.AppEvents;

namespace Dorsavan.DataManager
{
    /// <summary>
    /// Accepts an event reported for the same process as the unit's last app when the event's
    /// browser name equals that app's process name, ignoring case. Without a last app it rejects.
    /// </summary>
    internal class BrowserInEventCriteria : Criteria<AppEvent>
    {
        protected AppStateUnit _unit;

        public BrowserInEventCriteria(AppStateUnit unit)
        {
            _unit = unit;
        }
        public override bool Meet(AppEvent appEvent)
        {
            AppEvent lastApp = _unit.LastApp;
            if (lastApp == null)
                return false;

            string procId = appEvent.GetPropertyValue("Cp.ProcId");
            string browName = appEvent.GetPropertyValue("Cp.BrowName");

            string lastProcId = lastApp.GetPropertyValue("Cp.ProcId");
            string lastProcName = lastApp.GetPropertyValue("Cp.ProcName");

            // Process ids are compared as exact strings.
            return (lastProcId == procId)
                && string.Equals(browName, lastProcName, System.StringComparison.OrdinalIgnoreCase);
        }
    }
}

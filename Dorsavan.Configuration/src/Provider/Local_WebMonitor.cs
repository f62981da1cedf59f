/*
 * Wraps the web monitor's log file setting under local.webMonitor and creates the string item on
 * first access.
 */
namespace Dorsavan.Configuration.Provider
{
    public class Local_WebMonitor
    {
        private IConfigurationProvider _configuration;

        private StringItem _wwwMonitorLogFile;
        public StringItem WwwMonitorLogFile
        {
            get
            {
                // Once set, the field is never reset in this class, so the same item is returned
                // for the object's lifetime.
                if (_wwwMonitorLogFile == null)
                {
                    _wwwMonitorLogFile = new StringItem(_configuration, "local.webMonitor.wwwMonitorLogFile", string.Empty);
                }
                return _wwwMonitorLogFile;
            }
        }

        public Local_WebMonitor(IConfigurationProvider configuration)
        {
            _configuration = configuration;
        }
    }
}

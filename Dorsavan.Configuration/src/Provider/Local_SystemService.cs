/*
 * Supplies the system service's client list, built lazily from the provider kept by the
 * constructor.
 */
namespace Dorsavan.Configuration.Provider
{
    /// <summary>
    /// Client list for the system service ("AssemblyName;Version;Full.Class.Name"); by default the plug-ins it hosts.
    /// </summary>
    public class Local_SystemService
    {
        public StringListItem Clients
        {
            get
            {
                if (_clients == null)
                {
                    _clients = new StringListItem(_configuration, "local.systemService.clients#", new[] { "Dorsavan.SystemCommunicationService;1.0.0.0;Dorsavan.SystemCommunicationService.SystemCommunicationServicePlugin", "Dorsavan.SensMonitor;1.0.0.0;Dorsavan.SensMonitor.SensMonitorPlugin" });
                }
                return _clients;
            }
        }
        StringListItem _clients;

    private IConfigurationProvider _configuration;

    /// <summary>
    /// The provider stored here is the one the Clients item is bound to when it is first read.
    /// </summary>
    public Local_SystemService(IConfigurationProvider configuration)
    {
        _configuration = configuration;
    }
}
}

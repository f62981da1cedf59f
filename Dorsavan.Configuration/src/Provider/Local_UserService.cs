/*
 * Supplies the user service's client list, created on first access from the provider kept by the
 * constructor.
 */
namespace Dorsavan.Configuration.Provider
{
    /// <summary>
    /// Client list for the user service ("AssemblyName;Version;Full.Class.Name"); by default the plug-ins it hosts.
    /// </summary>
    public class Local_UserService
    {
        public StringListItem Clients
        {
            get
            {
                if (_clients == null)
                {
                    _clients = new StringListItem(_configuration, "local.userService.clients#", new[] { "Dorsavan.PauseMonitor;1.0.0.0;Dorsavan.PauseMonitor.PauseMonitorPlugin" });
                }
                return _clients;
            }
        }
        /// <summary>
        /// Null until Clients is first read; after that it holds the one item returned to every
        /// caller.
        /// </summary>
        StringListItem _clients;

    private IConfigurationProvider _configuration;

    public Local_UserService(IConfigurationProvider configuration)
    {
        _configuration = configuration;
    }
}
}

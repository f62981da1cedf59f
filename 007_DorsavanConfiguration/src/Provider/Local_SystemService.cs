namespace Dorsavan.Configuration.Provider
{
    /// <summary>
    /// Client list for the system service; empty by default.
    /// </summary>
    public class Local_SystemService
    {
        public StringListItem Clients
        {
            get
            {
                if (_clients == null)
                {
                    _clients = new StringListItem(_configuration, "local.systemService.clients#", new string[0]);
                }
                return _clients;
            }
        }
        StringListItem _clients;

    private IConfigurationProvider _configuration;

    public Local_SystemService(IConfigurationProvider configuration)
    {
        _configuration = configuration;
    }
}
}

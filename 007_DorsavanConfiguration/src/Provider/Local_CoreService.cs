namespace Dorsavan.Configuration.Provider
{
    /// <summary>
    /// Client list for the core service; empty by default.
    /// </summary>
    public class Local_CoreService
    {
        public StringListItem Clients
        {
            get
            {
                if (_clients == null)
                {
                    _clients = new StringListItem(_configuration, "local.coreService.clients#", new string[0]);
                }
                return _clients;
            }
        }
        StringListItem _clients;

    private IConfigurationProvider _configuration;

    public Local_CoreService(IConfigurationProvider configuration)
    {
        _configuration = configuration;
    }
}
}

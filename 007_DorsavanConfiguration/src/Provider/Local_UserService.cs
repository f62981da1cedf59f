namespace Dorsavan.Configuration.Provider
{
    /// <summary>
    /// Client list for the user service; empty by default.
    /// </summary>
    public class Local_UserService
    {
        public StringListItem Clients
        {
            get
            {
                if (_clients == null)
                {
                    _clients = new StringListItem(_configuration, "local.userService.clients#", new string[0]);
                }
                return _clients;
            }
        }
        StringListItem _clients;

    private IConfigurationProvider _configuration;

    public Local_UserService(IConfigurationProvider configuration)
    {
        _configuration = configuration;
    }
}
}

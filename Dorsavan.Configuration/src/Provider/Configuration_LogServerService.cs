/*
 * Holds one list setting for the log server service, created on first read from the stored
 * provider and cached.
 */
namespace Dorsavan.Configuration.Provider
{
    public class Configuration_LogServerService
    {
        public StringListItem CopyToAppInfoExceptions
        {
            get
            {
                if (_copyToAppInfoExceptions == null)
                {
                    // Unlike the endpoint list, the default is a one-element array, so the list is
                    // not empty when nothing is stored; the key is singular while the property
                    // name is plural.
                    _copyToAppInfoExceptions = new StringListItem(_configuration, "configuration.logServerService.copyToAppInfoException#", new[] { "4;*" });
                }
                return _copyToAppInfoExceptions;
            }
        }
        StringListItem _copyToAppInfoExceptions;

    private IConfigurationProvider _configuration;

    public Configuration_LogServerService(IConfigurationProvider configuration)
    {
        _configuration = configuration;
    }
}
}

/*
 * Holds the shared client management settings: a list of endpoints and a schedule string, each
 * created on first read against the stored provider and cached.
 */
namespace Dorsavan.Configuration.Provider
{
    public class Configuration_ClientManagementService
    {
        public StringListItem EndPoint
        {
            get
            {
                if (_endPoint == null)
                {
                    // The default is an empty array, so with nothing stored the list has no
                    // endpoints; the key ends in "#", as do the other list keys in these classes.
                    _endPoint = new StringListItem(_configuration, "configuration.clientManagementService.endPoint#", new string[0]);
                }
                return _endPoint;
            }
        }
        StringListItem _endPoint;

        public StringItem TriggerCloudCheck
        {
            get
            {
                if (_triggerCloudCheck == null)
                {
                    // The default carries random(…) tokens in the minute and hour positions, which
                    // are not plain cron syntax; this class only supplies the text.
                    _triggerCloudCheck = new StringItem(_configuration, "configuration.clientManagementService.triggerCloudCheck", "0 random(0,59) random(19,23) * * ? *");
                }
                return _triggerCloudCheck;
            }
        }
        StringItem _triggerCloudCheck;

    private IConfigurationProvider _configuration;

    public Configuration_ClientManagementService(IConfigurationProvider configuration)
    {
        _configuration = configuration;
    }
}
}

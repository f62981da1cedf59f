/*
 * Holds the setting manager's single schedule string, built on first read and cached.
 */
namespace Dorsavan.Configuration.Provider
{
    public class Configuration_SettingManager
    {
        public StringItem TriggerCron
        {
            get
            {
                if (_triggerCron == null)
                {
                    // Only the minute field is a random(…) token; the seconds are 0 and every
                    // other field is a wildcard, so the default recurs hourly.
                    _triggerCron = new StringItem(_configuration, "configuration.settingManager.triggerCron", "0 random(0,59) * * * ? *");
                }
                return _triggerCron;
            }
        }
        StringItem _triggerCron;

    private IConfigurationProvider _configuration;

    public Configuration_SettingManager(IConfigurationProvider configuration)
    {
        _configuration = configuration;
    }
}
}

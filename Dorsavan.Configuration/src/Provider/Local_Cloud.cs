/*
 * Wraps one cloud-related path setting under local.cloud and builds it on demand from the provider
 * passed to the constructor.
 */
namespace Dorsavan.Configuration.Provider
{
    public class Local_Cloud
    {
        private IConfigurationProvider _configuration;

        private StringItem _oldSettingPath;

        public StringItem OldSettingPath
        {
            get
            {
                // The first read builds the item with string.Empty and stores it; later reads skip
                // construction.
                if (_oldSettingPath == null)
                {
                    _oldSettingPath = new StringItem(_configuration, "local.cloud.oldSettingPath", string.Empty);
                }
                return _oldSettingPath;
            }
        }

        public Local_Cloud(IConfigurationProvider configuration)
        {
            _configuration = configuration;
        }
    }
}

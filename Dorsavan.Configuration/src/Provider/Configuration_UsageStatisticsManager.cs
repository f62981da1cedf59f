/*
 * Carries the usage statistics send schedule as a lazily built string item under
 * configuration.usageStatisticsManager.
 */
namespace Dorsavan.Configuration.Provider
{
    public class Configuration_UsageStatisticsManager
    {
        #region Private fields

        private IConfigurationProvider _configuration;

        #endregion

        #region Public Properties

        private StringItem _sendCron;
        public StringItem SendCron
        {
            // The random(...) tokens in the third argument are kept verbatim; this getter neither
            // expands nor checks them before caching the item.
            get { return _sendCron ?? (_sendCron = new StringItem(_configuration, "configuration.usageStatisticsManager.sendCron", "random(0,59) random(0,59) 13 * * ? *")); }
        }

        #endregion

        #region Constructors

        public Configuration_UsageStatisticsManager(IConfigurationProvider configuration)
        {
            _configuration = configuration;
        }

        #endregion
    }
}

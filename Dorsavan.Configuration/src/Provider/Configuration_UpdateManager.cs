/*
 * Carries the update manager's check schedule as a string item under configuration.updateManager.
 */
namespace Dorsavan.Configuration.Provider
{
    public class Configuration_UpdateManager
    {
        #region Private fields

        private IConfigurationProvider _configuration;

        #endregion

        #region Public Properties

        private StringItem _checkUpdateCron;

        public StringItem CheckUpdateCron
        {
            // The random(...) tokens stay inside the string as written; nothing in this getter
            // expands or checks them. The item is built once and then cached.
            get { return _checkUpdateCron ?? (_checkUpdateCron = new StringItem(_configuration, "configuration.updateManager.checkUpdateCron", "0 random(0,59) random(8,19) ? * random(2,6) *")); }
        }

        #endregion

        #region Constructors

        public Configuration_UpdateManager(IConfigurationProvider configuration)
        {
            _configuration = configuration;
        }

        #endregion
    }
}

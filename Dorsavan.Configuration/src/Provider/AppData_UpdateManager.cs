/*
 * Provides the update manager's stored last-check value as a string item under the
 * appData.updateManager key path.
 */
namespace Dorsavan.Configuration.Provider
{
    public class AppData_UpdateManager
    {
        #region Private fields

        private IConfigurationProvider _configuration;

        #endregion

        #region Public Properties

        private StringItem _lastCheckUpdate;
        public StringItem LastCheckUpdate
        {
            // Kept as a StringItem, not a DateTimeItem as in the usage statistics group. It is
            // built on first access with null as its third argument.
            get { return _lastCheckUpdate ?? (_lastCheckUpdate = new StringItem(_configuration, "appData.updateManager.lastCheckUpdate", null)); }
        }

        #endregion

        #region Constructors

        public AppData_UpdateManager(IConfigurationProvider configuration)
        {
            _configuration = configuration;
        }

        #endregion
    }
}

/*
 * Exposes the appData.gui section. Its only member is a nested statistics group that uses this
 * object's configuration provider.
 */
namespace Dorsavan.Configuration.Provider
{
    public class AppData_Gui
    {
        #region Private fields

        private IConfigurationProvider _configuration;

        #endregion

        #region Public Properties

        private AppData_Gui_Statistics _statistics;
        public AppData_Gui_Statistics Statistics
        {
            // The nested group is created once, on first access, and receives the same provider,
            // so both levels read through one source.
            get { return _statistics ?? (_statistics = new AppData_Gui_Statistics(_configuration)); }
        }

        #endregion

        #region Constructors

        public AppData_Gui(IConfigurationProvider configuration)
        {
            _configuration = configuration;
        }

        #endregion
    }
}

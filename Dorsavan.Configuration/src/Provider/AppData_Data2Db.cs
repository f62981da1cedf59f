/*
 * Groups one string setting under the appData.data2Db key path and builds it lazily from the
 * configuration provider passed to the constructor.
 */
namespace Dorsavan.Configuration.Provider
{
    public class AppData_Data2Db
    {
        #region Private fields

        private IConfigurationProvider _configuration;

        #endregion

        #region Public Properties

        private StringItem _lastImport;
        public StringItem LastImportWa
        {
            // The item is built on the first read, with null as the third argument. Later reads
            // return the cached instance.
            get { return _lastImport ?? (_lastImport = new StringItem(_configuration, "appData.data2Db.lastImportWa", null)); }
        }

        #endregion

        #region Constructors

        public AppData_Data2Db(IConfigurationProvider configuration)
        {
            _configuration = configuration;
        }

        #endregion
    }
}

/*
 * Wraps one boolean setting for the operator section, keyed
 * appData.operator.downloadWebCategories, and builds it on demand.
 */
namespace Dorsavan.Configuration.Provider
{
    public class AppData_Operator
    {
        #region Private fields

        private IConfigurationProvider _configuration;

        #endregion

        #region Public Properties

        private BoolItem _downloadWebCategories;
        public BoolItem DownloadWebCategories
        {
            get
            {
                // This explicit null check does the same job as the ?? form in the other classes:
                // the item is built once and cached in the field.
                if (_downloadWebCategories == null)
                {
                    // true is passed as the third argument here, where other items pass 0, null or
                    // a string.
                    _downloadWebCategories = new BoolItem(_configuration, "appData.operator.downloadWebCategories", true);
                }
                return _downloadWebCategories;
            }
        }

        #endregion

        #region Constructors

        public AppData_Operator(IConfigurationProvider configuration)
        {
            _configuration = configuration;
        }

        #endregion
    }
}

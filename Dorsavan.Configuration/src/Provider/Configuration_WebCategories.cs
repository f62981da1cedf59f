/*
 * Holds two string settings for web categories, AS3Bucket and AS3Path. Each is created lazily over
 * the provider given to the constructor.
 */
namespace Dorsavan.Configuration.Provider
{
    public class Configuration_WebCategories
    {
        #region Private fields

        private IConfigurationProvider _configuration;

        #endregion

        #region Public Properties

        private StringItem _AS3Bucket;

        public StringItem AS3Bucket
        {
            // The key segment keeps the property's own casing, so the key ends in AS3Bucket rather
            // than a camel-cased form.
            get { return _AS3Bucket ?? (_AS3Bucket = new StringItem(_configuration, "configuration.webCategories.AS3Bucket", string.Empty)); }
        }

        private StringItem _AS3Path;

        public StringItem AS3Path
        {
            // Created on first read and cached like AS3Bucket. The two items are independent, so
            // reading one does not build the other.
            get { return _AS3Path ?? (_AS3Path = new StringItem(_configuration, "configuration.webCategories.AS3Path", "")); }
        }

        #endregion

        #region Constructors

        public Configuration_WebCategories(IConfigurationProvider configuration)
        {
            _configuration = configuration;
        }

        #endregion
    }
}

/*
 * Holds the cloud storage settings (access key, secret key, two bucket names and the service
 * address) as string items created on first read and cached. Every default is string.Empty, so an
 * unconfigured value is empty text rather than null.
 */
namespace Dorsavan.Configuration.Provider
{
    public class Configuration_Cloud
    {
        public StringItem AS3Key
        {
            get
            {
                if (_AS3Key == null)
                {
                    // The stored key is this literal, not the property name; changing the string
                    // would make values already saved under the old key unreachable through this
                    // property.
                    _AS3Key = new StringItem(_configuration, "configuration.cloud.AS3Key", string.Empty);
                }
                return _AS3Key;
            }
        }
        StringItem _AS3Key;

        public StringItem AS3SecretKey
        {
            get
            {
                if (_AS3SecretKey == null)
                {
                    // Same shape as AS3Key, with the same empty default, so an empty key pair is
                    // what an unconfigured installation supplies.
                    _AS3SecretKey = new StringItem(_configuration, "configuration.cloud.AS3SecretKey", string.Empty);
                }
                return _AS3SecretKey;
            }
        }
        StringItem _AS3SecretKey;

        public StringItem AS3Bucket
        {
            get
            {
                if (_AS3Bucket == null)
                {
                    _AS3Bucket = new StringItem(_configuration, "configuration.cloud.AS3Bucket", string.Empty);
                }
                return _AS3Bucket;
            }
        }
        StringItem _AS3Bucket;

        public StringItem AS3SettingsBucket
        {
            get
            {
                if (_AS3SettingsBucket == null)
                {
                    // Kept apart from AS3Bucket: settings and data can name different buckets, and
                    // neither item falls back to the other when empty.
                    _AS3SettingsBucket = new StringItem(_configuration, "configuration.cloud.AS3SettingsBucket", string.Empty);
                }
                return _AS3SettingsBucket;
            }
        }
        StringItem _AS3SettingsBucket;

        /// <summary>
        /// The S3 service address, e.g. http://127.0.0.1:26541/ for a stand-in; empty means Amazon
        /// S3 in its fixed region. Not protected.
        /// </summary>
        public StringItem AS3ServiceUrl
        {
            get
            {
                if (_AS3ServiceUrl == null)
                {
                    _AS3ServiceUrl = new StringItem(_configuration, "configuration.cloud.AS3ServiceUrl", string.Empty);
                }
                return _AS3ServiceUrl;
            }
        }
        StringItem _AS3ServiceUrl;

    private IConfigurationProvider _configuration;

    public Configuration_Cloud(IConfigurationProvider configuration)
    {
        _configuration = configuration;
    }
}
}

/*
 * Wraps the licence number setting under configuration.licence and creates the string item only
 * when LicenceNumber is first read.
 */
namespace Dorsavan.Configuration.Provider
{
    public class Configuration_Licence
    {
        private IConfigurationProvider _configuration;

        private StringItem _licenceNumber;
        public StringItem LicenceNumber
        {
            get
            {
                // The field is checked and assigned once. Every later read returns the cached item
                // that was built with string.Empty as its third argument.
                if (_licenceNumber == null)
                {
                    _licenceNumber = new StringItem(_configuration, "configuration.licence.licenceNumber", string.Empty);
                }
                return _licenceNumber;
            }
        }

        public Configuration_Licence(IConfigurationProvider configuration)
        {
            _configuration = configuration;
        }
    }
}

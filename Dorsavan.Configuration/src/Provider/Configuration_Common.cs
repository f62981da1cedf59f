/*
 * Exposes the shared common settings (a rank, a client communication type, a data password and a
 * monitoring switch), each built on first read from the stored provider.
 */
namespace Dorsavan.Configuration.Provider
{
    public class Configuration_Common
    {
        public StringItem Rank
        {
            get
            {
                if (_rank == null)
                {
                    // Defaults to the text "master"; the value is a free string and is not checked
                    // against a list of ranks here.
                    _rank = new StringItem(_configuration, "configuration.common.rank", "master");
                }
                return _rank;
            }
        }
        StringItem _rank;

        public StringItem ClientCommunicationType
        {
            get
            {
                if (_clientCommunicationType == null)
                {
                    // Defaults to "direct"; like Rank it is plain text, with no set of allowed
                    // values defined in this class.
                    _clientCommunicationType = new StringItem(_configuration, "configuration.common.clientCommunicationType", "direct");
                }
                return _clientCommunicationType;
            }
        }
        StringItem _clientCommunicationType;

        public StringItem DataPassword
        {
            get
            {
                if (_dataPassword == null)
                {
                    // The default is null, not empty, unlike the other string defaults in this
                    // group, so code relying on the default receives no string at all.
                    _dataPassword = new StringItem(_configuration, "configuration.common.dataPassword", null);
                }
                return _dataPassword;
            }
        }
        StringItem _dataPassword;

        public BoolItem MonitoringEnabled
        {
            get
            {
                if (_monitoringEnabled == null)
                {
                    // Monitoring is on unless a stored value says otherwise.
                    _monitoringEnabled = new BoolItem(_configuration, "configuration.common.monitoringEnabled", true);
                }
                return _monitoringEnabled;
            }
        }
        BoolItem _monitoringEnabled;

    private IConfigurationProvider _configuration;

    public Configuration_Common(IConfigurationProvider configuration)
    {
        _configuration = configuration;
    }
}
}

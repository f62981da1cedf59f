/*
 * Holds local identity settings (unibase, group code and email) and a first-run flag, each created
 * on first read from the stored provider and cached.
 */
namespace Dorsavan.Configuration.Provider
{
    public class Local_Common
    {
        public StringItem Unibase
        {
            get
            {
                if (_unibase == null)
                {
                    // The default is null while GroupCode and Email default to empty, so an unset
                    // unibase and an unset group code do not carry the same default value.
                    _unibase = new StringItem(_configuration, "local.common.unibase", null);
                }
                return _unibase;
            }
        }
        StringItem _unibase;

        public StringItem GroupCode
        {
            get
            {
                if (_groupCode == null)
                {
                    _groupCode = new StringItem(_configuration, "local.common.groupCode", string.Empty);
                }
                return _groupCode;
            }
        }
        StringItem _groupCode;

        public StringItem Email
        {
            get
            {
                if (_email == null)
                {
                    _email = new StringItem(_configuration, "local.common.email", string.Empty);
                }
                return _email;
            }
        }
        StringItem _email;

        public BoolItem FirstRun
        {
            get
            {
                if (_firstRun == null)
                {
                    // Starts true, so the program counts as being on its first run until false is
                    // stored under this key.
                    _firstRun = new BoolItem(_configuration, "local.common.firstRun", true);
                }
                return _firstRun;
            }
        }
        BoolItem _firstRun;

    private IConfigurationProvider _configuration;

    public Local_Common(IConfigurationProvider configuration)
    {
        _configuration = configuration;
    }
}
}

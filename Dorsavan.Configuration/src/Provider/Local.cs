/*
 * Groups settings by component the same way Configuration does, but the groups with visible keys
 * here (Local_Setup, Local_Common, Local_ClientManagementService and Local_Data2Db) use keys
 * beginning with "local.". Each property returns one group object, built the first time it is read
 * and then cached in its field, and every group gets the IConfigurationProvider passed to the
 * constructor. Several groups share component names with Configuration, yet they are different
 * types with different keys.
 */
namespace Dorsavan.Configuration.Provider
{
    public class Local
    {
        public Local_LogServerDatabase LogServerDatabase
        {
            get
            {
                // Same lazy pattern as every property here: test the field, build once, return the
                // cached object.
                if (_logServerDatabase == null)
                {
                    _logServerDatabase = new Local_LogServerDatabase(_configuration);
                }
                return _logServerDatabase;
            }
        }
        Local_LogServerDatabase _logServerDatabase;

        /// <summary>
        /// Installation state (location, time, registration flags and a numeric status); see
        /// Local_Setup.
        /// </summary>
        public Local_Setup Setup
        {
            get
            {
                if (_setup == null)
                {
                    _setup = new Local_Setup(_configuration);
                }
                return _setup;
            }
        }
        Local_Setup _setup;

        /// <summary>
        /// Distinct from Configuration.Common: this group holds unibase, the group code, the email
        /// and the first-run flag.
        /// </summary>
        public Local_Common Common
        {
            get
            {
                if (_common == null)
                {
                    _common = new Local_Common(_configuration);
                }
                return _common;
            }
        }
        Local_Common _common;

        /// <summary>
        /// Local folders and certificate settings for client management; the endpoint list for the
        /// same component is in Configuration.ClientManagementService.
        /// </summary>
        public Local_ClientManagementService ClientManagementService
        {
            get
            {
                if (_clientManagementService == null)
                {
                    _clientManagementService = new Local_ClientManagementService(_configuration);
                }
                return _clientManagementService;
            }
        }
        Local_ClientManagementService _clientManagementService;

        /// <summary>
        /// Backup folders and connection strings; the matching schedule strings are in
        /// Configuration.Data2Db.
        /// </summary>
        public Local_Data2Db Data2Db
        {
            get
            {
                if (_data2Db == null)
                {
                    _data2Db = new Local_Data2Db(_configuration);
                }
                return _data2Db;
            }
        }
        Local_Data2Db _data2Db;

        public Local_CoreService CoreService
        {
            get
            {
                if (_coreService == null)
                {
                    _coreService = new Local_CoreService(_configuration);
                }
                return _coreService;
            }
        }
        Local_CoreService _coreService;

        public Local_UserService UserService
        {
            get
            {
                if (_userService == null)
                {
                    _userService = new Local_UserService(_configuration);
                }
                return _userService;
            }
        }
        Local_UserService _userService;

        public Local_SystemService SystemService
        {
            get
            {
                if (_systemService == null)
                {
                    _systemService = new Local_SystemService(_configuration);
                }
                return _systemService;
            }
        }
        Local_SystemService _systemService;

        public Local_UserServiceLauncherPlugin UserServiceLauncherPlugin
        {
            get
            {
                if (_userServiceLauncherPlugin == null)
                {
                    _userServiceLauncherPlugin = new Local_UserServiceLauncherPlugin(_configuration);
                }
                return _userServiceLauncherPlugin;
            }
        }
        Local_UserServiceLauncherPlugin _userServiceLauncherPlugin;

        public Local_Workstation Workstation
        {
            get
            {
                if (_workstation == null)
                {
                    _workstation = new Local_Workstation(_configuration);
                }
                return _workstation;
            }
        }
        Local_Workstation _workstation;

        public Local_Cloud Cloud
        {
            get
            {
                if (_cloud == null)
                {
                    _cloud = new Local_Cloud(_configuration);
                }
                return _cloud;
            }
        }
        /// <summary>
        /// Cache for Cloud; Local_Cloud is a separate type from Configuration_Cloud, so the two
        /// roots never hand out the same object.
        /// </summary>
        Local_Cloud _cloud;

        public Local_WebMonitor WebMonitor
        {
            get
            {
                if (_webMonitor == null)
                {
                    _webMonitor = new Local_WebMonitor(_configuration);
                }
                return _webMonitor;
            }
        }
        Local_WebMonitor _webMonitor;

    /// <summary>
    /// Shared by every group; kept as given and never reassigned in this class.
    /// </summary>
    private IConfigurationProvider _configuration;

    /// <summary>
    /// Builds no groups, so construction costs nothing until a property is read.
    /// </summary>
    public Local(IConfigurationProvider configuration)
    {
        _configuration = configuration;
    }
}
}

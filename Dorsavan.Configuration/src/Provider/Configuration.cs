/*
 * Groups the settings whose keys begin with "configuration." by component: each property hands out
 * one group object, and that group's items read their values through the IConfigurationProvider
 * given to the constructor. A group is built the first time its property is read and kept in its
 * field, so later reads return the same instance and any items cached inside it are reused. The
 * constructor builds nothing, and every group receives the same provider reference.
 */
namespace Dorsavan.Configuration.Provider
{
    public class Configuration
    {
        /// <summary>
        /// The group is created lazily; reading this property again returns the same
        /// Configuration_LogServerService, so its cached list item is reused rather than rebuilt.
        /// </summary>
        public Configuration_LogServerService LogServerService
        {
            get
            {
                // The field starts null and is assigned only here, so this test is what limits
                // construction to the first read; every property in this class follows the same
                // test, build, return pattern.
                if (_logServerService == null)
                {
                    _logServerService = new Configuration_LogServerService(_configuration);
                }
                return _logServerService;
            }
        }
        /// <summary>
        /// Cache for LogServerService; stays null until the property is first read.
        /// </summary>
        Configuration_LogServerService _logServerService;

        /// <summary>
        /// Holds the setting manager's single schedule item; see Configuration_SettingManager.
        /// </summary>
        public Configuration_SettingManager SettingManager
        {
            get
            {
                if (_settingManager == null)
                {
                    _settingManager = new Configuration_SettingManager(_configuration);
                }
                return _settingManager;
            }
        }
        Configuration_SettingManager _settingManager;

        /// <summary>
        /// Schedule strings for creating and sending packages; see Configuration_DataManager.
        /// </summary>
        public Configuration_DataManager DataManager
        {
            get
            {
                if (_dataManager == null)
                {
                    _dataManager = new Configuration_DataManager(_configuration);
                }
                return _dataManager;
            }
        }
        Configuration_DataManager _dataManager;

        /// <summary>
        /// Holds the schedule defaults for the Data2Db component; its backup folders and connection
        /// strings live in Local.Data2Db under "local." keys instead.
        /// </summary>
        public Configuration_Data2Db Data2Db
        {
            get
            {
                if (_data2Db == null)
                {
                    _data2Db = new Configuration_Data2Db(_configuration);
                }
                return _data2Db;
            }
        }
        Configuration_Data2Db _data2Db;

        /// <summary>
        /// Shared counterpart of Local.ClientManagementService: the endpoint list and a schedule
        /// string are here, while local paths and certificate items are there.
        /// </summary>
        public Configuration_ClientManagementService ClientManagementService
        {
            get
            {
                if (_clientManagementService == null)
                {
                    _clientManagementService = new Configuration_ClientManagementService(_configuration);
                }
                return _clientManagementService;
            }
        }
        Configuration_ClientManagementService _clientManagementService;

        public Configuration_UpdateManager UpdateManager
        {
            get
            {
                if (_updateManager == null)
                {
                    _updateManager = new Configuration_UpdateManager(_configuration);
                }
                return _updateManager;
            }
        }
        Configuration_UpdateManager _updateManager;

        /// <summary>
        /// Cloud storage keys, bucket names and service address, all defaulting to empty strings; a
        /// separate type from Local_Cloud.
        /// </summary>
        public Configuration_Cloud Cloud
        {
            get
            {
                if (_cloud == null)
                {
                    _cloud = new Configuration_Cloud(_configuration);
                }
                return _cloud;
            }
        }
        Configuration_Cloud _cloud;

        public Configuration_Licence Licence
        {
            get
            {
                if (_licence == null)
                {
                    _licence = new Configuration_Licence(_configuration);
                }
                return _licence;
            }
        }
        Configuration_Licence _licence;

        /// <summary>
        /// Not the same type as Local.Common; the two groups use "configuration.common." and
        /// "local.common." keys respectively, so a setting must be looked up under the right root.
        /// </summary>
        public Configuration_Common Common
        {
            get
            {
                if (_common == null)
                {
                    _common = new Configuration_Common(_configuration);
                }
                return _common;
            }
        }
        Configuration_Common _common;

        public Configuration_GarbageManager GarbageManager
        {
            get
            {
                if (_garbageManager == null)
                {
                    _garbageManager = new Configuration_GarbageManager(_configuration);
                }
                return _garbageManager;
            }
        }
        Configuration_GarbageManager _garbageManager;

        public Configuration_UsageStatisticsManager UsageStatisticsManager
        {
            get
            {
                if (_usageStatisticsManager == null)
                {
                    _usageStatisticsManager = new Configuration_UsageStatisticsManager(_configuration);
                }
                return _usageStatisticsManager;
            }
        }
        Configuration_UsageStatisticsManager _usageStatisticsManager;

        public Configuration_WebCategories WebCategories
        {
            get
            {
                if (_webCategories == null)
                {
                    _webCategories = new Configuration_WebCategories(_configuration);
                }
                return _webCategories;
            }
        }
        Configuration_WebCategories _webCategories;

    /// <summary>
    /// Set once by the constructor and passed unchanged to each group; nothing in this class
    /// reassigns it.
    /// </summary>
    private IConfigurationProvider _configuration;

    /// <summary>
    /// Only stores the provider; no group or item exists until one of the properties above is read.
    /// </summary>
    public Configuration(IConfigurationProvider configuration)
    {
        _configuration = configuration;
    }
}
}

/*
 * Groups application settings into section objects that each read and write values through one
 * shared configuration provider. AppData is the entry point: it receives the provider in its
 * constructor and creates each section object on first access, caching it so later reads return
 * the same instance. Each section object in turn creates StringItem values on first access, each
 * bound to a dotted key starting with "appData." and to a default value. Control thus flows from
 * an AppData accessor to a section accessor to a StringItem, which is handed the provider along
 * with its key.
 */
namespace Dorsavan.Configuration.Provider
{
    public class AppData
    {
        /// <summary>
        /// Shared by every section created below; it is assigned only in the constructor.
        /// </summary>
        private IConfigurationProvider _configuration;

        #region Accessors
        #region LogServerService
        private AppData_LogServerService _logServerService;
        /// <summary>
        /// Created on first read and cached in the backing field, so every later read returns the
        /// same object rather than a fresh one bound to the provider.
        /// </summary>
        public AppData_LogServerService LogServerService
        {
            get
            {
                if (_logServerService == null)
                {
                    _logServerService = new AppData_LogServerService(_configuration);
                }
                return _logServerService;
            }
        }
        private AppData_LogServerDatabase _logServerDatabase;
        /// <summary>
        /// Sits in the same region as LogServerService and follows the same lazy, cached creation.
        /// </summary>
        public AppData_LogServerDatabase LogServerDatabase
        {
            get
            {
                if (_logServerDatabase == null)
                {
                    _logServerDatabase = new AppData_LogServerDatabase(_configuration);
                }
                return _logServerDatabase;
            }
        }
        #endregion LogServerService
        /// <summary>
        /// Data2Db and the sections after it are created the same way, each getting its own cached
        /// object built from the shared provider.
        /// </summary>
        private AppData_Data2Db _data2Db;
        public AppData_Data2Db Data2Db
        {
            get
            {
                if (_data2Db == null)
                {
                    _data2Db = new AppData_Data2Db(_configuration);
                }
                return _data2Db;
            }
        }
        private AppData_DataManager _dataManager;
        public AppData_DataManager DataManager
        {
            get
            {
                if (_dataManager == null)
                {
                    _dataManager = new AppData_DataManager(_configuration);
                }
                return _dataManager;
            }
        }
        private AppData_Setting _setting;
        public AppData_Setting Setting
        {
            get
            {
                if (_setting == null)
                {
                    _setting = new AppData_Setting(_configuration);
                }
                return _setting;
            }
        }
        private AppData_ClientManagementService _clientManagementService;
        public AppData_ClientManagementService ClientManagementService
        {
            get
            {
                if (_clientManagementService == null)
                {
                    _clientManagementService = new AppData_ClientManagementService(_configuration);
                }
                return _clientManagementService;
            }
        }
        private AppData_UpdateManager _updateManager;
        public AppData_UpdateManager UpdateManager
        {
            get
            {
                if (_updateManager == null)
                {
                    _updateManager = new AppData_UpdateManager(_configuration);
                }
                return _updateManager;
            }
        }
        private AppData_UsageStatisticsManager _usageStatisticsManager;
        public AppData_UsageStatisticsManager UsageStatisticsManager
        {
            get
            {
                if (_usageStatisticsManager == null)
                {
                    _usageStatisticsManager = new AppData_UsageStatisticsManager(_configuration);
                }
                return _usageStatisticsManager;
            }
        }
        private AppData_Gui _gui;
        public AppData_Gui Gui
        {
            get
            {
                if (_gui == null)
                {
                    _gui = new AppData_Gui(_configuration);
                }
                return _gui;
            }
        }
        private AppData_Operator _operator;
        public AppData_Operator Operator
        {
            get
            {
                if (_operator == null)
                {
                    _operator = new AppData_Operator(_configuration);
                }
                return _operator;
            }
        }
        #endregion Accessors
        #region Constructor
        /// <summary>
        /// Keeps the provider as given; each section accessor passes this same reference on when it
        /// first builds its section.
        /// </summary>
        public AppData(IConfigurationProvider configuration)
        {
            _configuration = configuration;
        }
        #endregion Constructor
    }

    /// <summary>
    /// Holds settings whose keys all start with appData.clientManagementService; each property
    /// builds its StringItem lazily from the provider handed over by AppData.
    /// </summary>
    public class AppData_ClientManagementService
    {
        #region Constructor
        public AppData_ClientManagementService(IConfigurationProvider configuration)
        {
            _configuration = configuration;
        }
        #endregion Constructor
        #region Accessors
        private IConfigurationProvider _configuration;
        #endregion Accessors

        private StringItem _password;
        /// <summary>
        /// Register Password
        /// </summary>
        public StringItem Password
        {
            get
            {
                if (_password == null)
                {
                    // The key ties this item to its stored value; an empty string is its default,
                    // unlike the time items below, which default to null.
                    _password = new StringItem(_configuration, "appData.clientManagementService.password", string.Empty);
                }
                return _password;
            }
        }
        private StringItem _lastCloudCheckTime;
        /// <summary>
        /// Time for last check for changes to client settings in the cloud.
        /// </summary>
        public StringItem LastCloudCheckTime
        {
            get
            {
                if (_lastCloudCheckTime == null)
                {
                    // The time is kept as a string item under its own key, with null passed as the
                    // default.
                    _lastCloudCheckTime = new StringItem(_configuration, "appData.clientManagementService.lastCloudCheckTime", null);
                }
                return _lastCloudCheckTime;
            }
        }
        private StringItem _lastSuccessSendSetting;
        /// <summary>
        /// Time for last success send settings to cloud.
        /// </summary>
        public StringItem LastSuccessSendSetting
        {
            get
            {
                if (_lastSuccessSendSetting == null)
                {
                    // Same pattern as LastCloudCheckTime, under a separate key so the send time
                    // and the check time are kept apart.
                    _lastSuccessSendSetting = new StringItem(_configuration, "appData.clientManagementService.lastSuccessSendSetting", null);
                }
                return _lastSuccessSendSetting;
            }
        }
    }
    /// <summary>
    /// Holds a single setting under the appData.dataManager key prefix, created on first access
    /// like the other sections.
    /// </summary>
    public class AppData_DataManager
    {
        #region Constructor
        public AppData_DataManager(IConfigurationProvider configuration)
        {
            _configuration = configuration;
        }
        #endregion Constructor
        #region Accessors
        private IConfigurationProvider _configuration;
        #endregion Accessors

        private StringItem _lastCreatePackage;
        /// <summary>
        /// Time for last create package.
        /// </summary>
        public StringItem LastCreatePackage
        {
            get
            {
                if (_lastCreatePackage == null)
                {
                    // Default is null, as with the other time items.
                    _lastCreatePackage = new StringItem(_configuration, "appData.dataManager.lastCreatePackage", null);
                }
                return _lastCreatePackage;
            }
        }
    }
}

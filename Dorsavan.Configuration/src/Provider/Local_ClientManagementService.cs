/*
 * Holds the client management settings for this installation: three communication security items
 * that default to empty strings, and the WaData, AppData and MsiStorage folders plus the client
 * setting file, which default to locations under the application base directory. Every item is
 * created on first read and cached, and each path default is computed at that moment, so a later
 * change to the base directory does not alter an item already built.
 */
namespace Dorsavan.Configuration.Provider
{
    public class Local_ClientManagementService
    {
        public StringItem CommunicationSecurityDb
        {
            get
            {
                if (_communicationSecurityDb == null)
                {
                    // Empty default, as for both certificate items below; nothing in this class
                    // tells an empty value from a missing one.
                    _communicationSecurityDb = new StringItem(_configuration, "local.clientManagementService.communicationSecurityDb", string.Empty);
                }
                return _communicationSecurityDb;
            }
        }
        StringItem _communicationSecurityDb;

        public StringItem CommunicationSecurityCert
        {
            get
            {
                if (_communicationSecurityCert == null)
                {
                    _communicationSecurityCert = new StringItem(_configuration, "local.clientManagementService.communicationSecurityCert", string.Empty);
                }
                return _communicationSecurityCert;
            }
        }
        StringItem _communicationSecurityCert;

        public StringItem CommunicationSecurityClientCert
        {
            get
            {
                if (_communicationSecurityClientCert == null)
                {
                    _communicationSecurityClientCert = new StringItem(_configuration, "local.clientManagementService.communicationSecurityClientCert", string.Empty);
                }
                return _communicationSecurityClientCert;
            }
        }
        StringItem _communicationSecurityClientCert;

        public StringItem WaDataPath
        {
            get
            {
                if (_waDataPath == null)
                {
                    // The program's folder (under Mono the process's main module is the runtime).
                    string basePath = System.AppDomain.CurrentDomain.BaseDirectory;

                    // Example: with a base directory of C:\App\ the default becomes
                    // C:\App\WaData\; the trailing backslash keeps it a folder path, unlike the
                    // backup folders in Local_Data2Db.
                    _waDataPath = new StringItem(_configuration, "local.clientManagementService.waDataPath", System.IO.Path.Combine(basePath, "WaData\\"));
                }
                return _waDataPath;
            }
        }
        StringItem _waDataPath;

        public StringItem AppDataPath
        {
            get
            {
                if (_appDataPath == null)
                {
                    // Read again rather than shared with WaDataPath, because each property builds
                    // its item on its own and either may be read first.
                    string basePath = System.AppDomain.CurrentDomain.BaseDirectory;

                    // Same pattern: a base directory of C:\App\ gives C:\App\AppData\.
                    _appDataPath = new StringItem(_configuration, "local.clientManagementService.appDataPath", System.IO.Path.Combine(basePath, "AppData\\"));
                }
                return _appDataPath;
            }
        }
        StringItem _appDataPath;

        public StringItem MsiStoragePath
        {
            get
            {
                if (_msiStoragePath == null)
                {
                    string basePath = System.AppDomain.CurrentDomain.BaseDirectory;

                    // Same pattern: a base directory of C:\App\ gives C:\App\MsiStorage\.
                    _msiStoragePath = new StringItem(_configuration, "local.clientManagementService.msiStoragePath", System.IO.Path.Combine(basePath, "MsiStorage\\"));
                }
                return _msiStoragePath;
            }
        }
        StringItem _msiStoragePath;

        public StringListItem ClientSettingFileName
        {
            get
            {
                if (_clientSettingFileName == null)
                {
                    string basePath = System.AppDomain.CurrentDomain.BaseDirectory;

                    // The default is a one-element list whose file sits in a "setting" subfolder:
                    // a base directory of C:\App\ gives C:\App\setting\monitor.xml.
                    _clientSettingFileName = new StringListItem(_configuration, "local.clientManagementService.clientSettingFileName#", new[] { System.IO.Path.Combine(basePath,
                            "setting\\monitor.xml") });
                }
                return _clientSettingFileName;
            }
        }
        StringListItem _clientSettingFileName;

    private IConfigurationProvider _configuration;

    public Local_ClientManagementService(IConfigurationProvider configuration)
    {
        _configuration = configuration;
    }
}
}

/*
 * Holds local paths and connection strings for the Data2Db component: two backup folders that
 * default under the program folder, and two connection strings that default to empty. Items are
 * built on first read and cached, and the folder defaults come from GetProgramFolder at that time.
 */
namespace Dorsavan.Configuration.Provider
{
    public class Local_Data2Db
    {
        public StringItem WaDataBackupPath
        {
            get
            {
                if (_waDataBackupPath == null)
                {
                    string exeFolder = GetProgramFolder();

                    // Example: a base directory of C:\App\ gives C:\App\BackupWaData, with no
                    // trailing separator, unlike the folder defaults in
                    // Local_ClientManagementService.
                    string backupPath = System.IO.Path.Combine(exeFolder, "BackupWaData");
                    _waDataBackupPath = new StringItem(_configuration, "local.data2Db.waDataBackupPath", backupPath);
                }
                return _waDataBackupPath;
            }
        }
        StringItem _waDataBackupPath;

        public StringItem AppDataBackupPath
        {
            get
            {
                if (_appDataBackupPath == null)
                {
                    string exeFolder = GetProgramFolder();

                    // Same rule: a base directory of C:\App\ gives C:\App\BackupAppData.
                    string backupPath = System.IO.Path.Combine(exeFolder, "BackupAppData");
                    _appDataBackupPath = new StringItem(_configuration, "local.data2Db.appDataBackupPath", backupPath);
                }
                return _appDataBackupPath;
            }
        }
        StringItem _appDataBackupPath;

        public StringItem AppDbConnectionString
        {
            get
            {
                if (_appDbConnectionString == null)
                {
                    // Empty default for both connection strings; nothing here builds a connection
                    // string, so an unset value stays empty text.
                    _appDbConnectionString = new StringItem(_configuration, "local.data2Db.appDbConnectionString", string.Empty);
                }
                return _appDbConnectionString;
            }
        }
        StringItem _appDbConnectionString;

        public StringItem WaDbConnectionString
        {
            get
            {
                if (_waDbConnectionString == null)
                {
                    _waDbConnectionString = new StringItem(_configuration, "local.data2Db.waDbConnectionString", string.Empty);
                }
                return _waDbConnectionString;
            }
        }
        StringItem _waDbConnectionString;

    private IConfigurationProvider _configuration;

    public Local_Data2Db(IConfigurationProvider configuration)
    {
        _configuration = configuration;
    }

    /// <summary>
    /// The program's folder (under Mono the process's main module is the runtime).
    /// </summary>
    private static string GetProgramFolder()
    {
        // Static because it uses no instance state; both backup properties call it, so the base
        // folder comes from this one place.
        return System.AppDomain.CurrentDomain.BaseDirectory;
    }
}
}

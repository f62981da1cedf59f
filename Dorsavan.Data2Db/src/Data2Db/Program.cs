/*
 * Reads two connection strings from local configuration and builds a data provider for each
 * database. It then imports app data and, after that returns, Wa data, with both importers sharing
 * one file system and configuration provider. Unhandled exceptions are sent to the log client.
 */
using System;
using Dorsavan.AppDbProvider;
using Dorsavan.AppEvent.Provider;
using Dorsavan.AppLog;
using Dorsavan.Configuration.Provider;
using Dorsavan.Constants;
using Dorsavan.FileSystem;
using Dorsavan.ServicePluginManager.Data;
using Dorsavan.ServicePluginManager.Data.Client;
using Dorsavan.ServicePluginManager.Producer;
using Dorsavan.WaDbProvider;

namespace Dorsavan.Data2Db
{
  class Program
  {
    static void Main(string[] args)
    {
      // Registered first so that failures in the configuration reads, provider setup or either
      // import below reach the log client.
      AppDomain.CurrentDomain.UnhandledException +=
        UnhandledExceptionHandler;

      IFileSystemProvider fileSysProvider =
        new FileSystemProvider();

      var configProvider =
        new ConfigurationProvider();

      // App db import

      var appDbConnStr =
        configProvider.Local.Data2Db.AppDbConnectionString
        .GetValue();

      // Wa db import
      
      var waDbConnStr =
        configProvider.Local.Data2Db.WaDbConnectionString
        .GetValue();

      var appDbProvider =
        new DataProvider(appDbConnStr);

      var waDbProvider = new WaDbDataProvider(waDbConnStr);

      // App data

      var backupManagerApp =
        new BackupManager(
          fileSysProvider, appDbProvider, configProvider, appDbProvider.SessionFactory);

      backupManagerApp.ImportAppData();

      // Wa data
      
      var backupManagerWa =
        new BackupManagerWa(
          fileSysProvider, waDbProvider, configProvider, waDbProvider.SessionFactory);

      // Runs only if ImportAppData returned without throwing.
      backupManagerWa.ImportWaData();
    }


    static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
    {
      // ExceptionObject is typed as object, so it is cast before sending.
      AppLogClient.QuickSendException((Exception)args.ExceptionObject);
    }
  }
}

/*
 * Plugin that runs the Wa and app-data imports on cron schedules. Run reads both cron expressions,
 * schedules a WaDataJob and an AppDataJob, and blocks on DieSignal. Each job run builds fresh
 * providers and a BackupManagerWa or BackupManager. Any exception from the import is caught in
 * Execute, written to the plugin log and sent to AppLogClient. ImportException, which
 * BackupManagerWa throws, is declared here.
 */
using System;

using Dorsavan.ServicePluginManager;
using Dorsavan.FileSystem;
using Dorsavan.Configuration.Provider;
using Dorsavan.AppDbProvider;
using Dorsavan.Scheduler;
using Dorsavan.Scheduler.Triggers;
using Dorsavan.WaDbProvider;
using Dorsavan.AppLog;
using Dorsavan.Configuration;

namespace Dorsavan.Data2Db
{
    public class Data2DbPlugin : LicenceDependentPlugin
    {
        private IConfigurationProvider _configurationProvider = null;

        /// <summary>
        /// Uses a new ConfigurationProvider; the other constructor lets a caller supply the one
        /// that the schedules are read from.
        /// </summary>
        public Data2DbPlugin()
            : this(new ConfigurationProvider())
        {
        }

        public Data2DbPlugin(IConfigurationProvider configurationProvider)
            : base()
        {
            ModuleName = "Data2Db";

            _configurationProvider = configurationProvider;
        }

        /// <summary>
        /// The cron expressions come from the shared Configuration section, not Local, and are read
        /// once per Run, so a changed schedule needs a new Run. Leaving the using after DieSignal
        /// disposes the scheduler.
        /// </summary>
        override public void Run(object objParam)
        {
            string cronScheduleWa = _configurationProvider.Configuration.Data2Db.TriggerCronWaData.GetValue();
            string cronScheduleApp = _configurationProvider.Configuration.Data2Db.TriggerCronAppData.GetValue();

            using (IScheduler scheduler = SchedulerFactory.GetScheduler(null))
            {
                WaDataJob waDataJob = new WaDataJob(this);
                AppDataJob appDataJob = new AppDataJob(this);

                ITrigger waDataTrigger = TriggerFactory.CreateCronTrigger("triggerCronWaData", cronScheduleWa);
                ITrigger appDataTrigger = TriggerFactory.CreateCronTrigger("triggerCronAppData", cronScheduleApp);

                scheduler.ScheduleJob(waDataJob, waDataTrigger);
                scheduler.ScheduleJob(appDataJob, appDataTrigger);
                DieSignal.WaitOne();
            }
        }

        /// <summary>
        /// Builds its own providers from local configuration on each run, so the injected
        /// _configurationProvider affects only the schedules; exceptions go up to
        /// AppDataJob.Execute.
        /// </summary>
        public void TriggerImportAppLogs()
        {
            FileSystemProvider fsProvider = new FileSystemProvider();
            ConfigurationProvider configProvider = new ConfigurationProvider();
            string connectionString = configProvider.Local.Data2Db.AppDbConnectionString.GetValue();

            DataProvider dataProvider = new DataProvider(connectionString);
            BackupManager manager = new BackupManager(fsProvider, dataProvider, configProvider);
            manager.ImportAppData();
        }

        public void TriggerImportWaStatistics()
        {
            FileSystemProvider fsProvider = new FileSystemProvider();
            ConfigurationProvider configProvider = new ConfigurationProvider();
            string connectionString = configProvider.Local.Data2Db.WaDbConnectionString.GetValue();

            // The Wa data provider is disposed once the import finishes or throws.
            using (WaDbDataProvider dataProvider = new WaDbDataProvider(connectionString))
            {
                BackupManagerWa manager = new BackupManagerWa(fsProvider, dataProvider, configProvider);
                manager.ImportWaData();
            }
        }

        #region inner class

        #region AppDataJob inner class

        /// <summary>
        /// Scheduler job that forwards to the parent plugin's app-data import; Execute catches any
        /// exception from it, writes it to the plugin log and sends it to AppLogClient.
        /// </summary>
        internal class AppDataJob : ISchedulerJob
        {
            private string _jobName;
            private Data2DbPlugin _parentPlugin;

            public AppDataJob(Data2DbPlugin parentPlugin)
            {
                _parentPlugin = parentPlugin;
                _jobName = "AppDataJob";
            }

            public AppDataJob(string jobName)
            {
                _jobName = jobName;
            }

            public void Execute(object context)
            {
                try
                {

                    _parentPlugin.TriggerImportAppLogs();
                }
                catch (Exception ex)
                {
                    _parentPlugin.WriteLog(ex);
                    AppLogClient.QuickSendException(ex);
                }
            }

            public string JobName
            {
                get { return _jobName; }
            }
        }

        #endregion AppDataJob inner class

        #region WaDataJob inner class

        /// <summary>
        /// Same pattern as AppDataJob, forwarding to the Wa statistics import.
        /// </summary>
        internal class WaDataJob : ISchedulerJob
        {
            private string _jobName;
            private Data2DbPlugin _parentPlugin;

            public WaDataJob(Data2DbPlugin parentPlugin)
            {
                _parentPlugin = parentPlugin;
                _jobName = "WaDataJob";
            }

            public WaDataJob(string jobName)
            {
                _jobName = jobName;
            }

            public void Execute(object context)
            {
                try
                {
                    _parentPlugin.TriggerImportWaStatistics();
                }
                catch (Exception ex)
                {
                    _parentPlugin.WriteLog(ex);
                    AppLogClient.QuickSendException(ex);
                }
            }

            public string JobName
            {
                get { return _jobName; }
            }
        }

        #endregion WaDataJob inner class

        #endregion inner class


    }

    /// <summary>
    /// Raised by BackupManagerWa for a duplicate user time frame or to wrap a file's error with its
    /// name; the last constructor supports serialization.
    /// </summary>
    class ImportException : Exception
    {
        public ImportException() : base("Import error.") { }
        public ImportException(string message) : base(message) { }
        public ImportException(string message, Exception innerException) : base(message, innerException) { }
        public ImportException(System.Runtime.Serialization.SerializationInfo info,
                                            System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}

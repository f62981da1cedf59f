/*
 * Runs a service plugin that periodically removes old data: log collections in every log-server
 * region and old time-frame records in the data database. Run schedules a cron-triggered
 * GarbageCleanJob, does one clean straight away, and then blocks until the plugin's die signal is
 * set. The scheduler is disposed even if any of these steps throws. Each clean, whether started by
 * the cron trigger or directly, goes through TriggerClean.
 */
using System;
using Dorsavan.Configuration.Provider;
using Dorsavan.LogServerDatabase;
using Dorsavan.Scheduler;
using Dorsavan.Scheduler.Triggers;
using Dorsavan.ServicePluginManager;
using Dorsavan.FileSystem;
using Dorsavan.AppLog;

namespace Dorsavan.GarbageManager
{
    public class GarbageManagerPlugin : LicenceDependentPlugin
    {
        private IConfigurationProvider _configuration;

        public GarbageManagerPlugin()
            : this(new ConfigurationProvider())
        {
        }

        public GarbageManagerPlugin(IConfigurationProvider configurationProvider)
        {
            ModuleName = "GarbageManager";
            _configuration = configurationProvider;

            // The static LogServerDb settings are assigned here, before Run or TriggerClean
            // reaches LogServerDb.Instance.
            LogServerDb.Logger = AppLogClient.GetLogger();
            LogServerDb.ConfigurationProvider = _configuration;
            LogServerDb.FileSystemProvider = new FileSystemProvider();
        }

        /// <param name="objParam">WindowsService parameters that are obtained by overriden OnStart(string[] args) method. Just ignored here.</param>
        public override void Run(object objParam)
        {
            WriteLog("GarbageManagerPlugin.DoWorkInternal() start");

            // The cron expression that sets how often the scheduled clean repeats.
            string cleanCron = _configuration.Configuration.GarbageManager.CleanCron.GetValue();

            IScheduler scheduler = SchedulerFactory.GetScheduler(null);

            try
            {
                ISchedulerJob cleanJob = new GarbageCleanJob(this);

                ITrigger cleanTrigger = TriggerFactory.CreateCronTrigger("triggerCronGarbage", cleanCron);

                scheduler.ScheduleJob(cleanJob, cleanTrigger);

                // Cleans once at startup on this thread, so the first run does not wait for the
                // first cron firing. An exception here skips the wait and goes to the finally
                // block.
                TriggerClean();

                // Blocks until the plugin is told to stop. Meanwhile the scheduler keeps firing
                // the clean job.
                DieSignal.WaitOne();
                WriteLog("GarbageManagerPlugin.DoWorkInternal() die set");
            }
            finally
            {
                if (scheduler != null)
                { 
                    scheduler.Dispose(); 
                }
            }
            
            WriteLog("GarbageManagerPlugin.DoWorkInternal() end");
        }

        public void TriggerClean()
        {
            // Logs are cleaned first. If that throws, the database records are not cleaned on that
            // run.
            CleanOldLogs();
            CleanOldDbRecords();
        }

        private void CleanOldDbRecords()
        {
            string connectionString = _configuration.Local.Data2Db.WaDbConnectionString.GetValue();
            DeleteOldDataProvider deleteOldDataProvider = new DeleteOldDataProvider(connectionString);

            deleteOldDataProvider.DeleteOldData();
        }

        public void CleanOldLogs()
        {
            // LogsAge is read as seconds. For example, 86400 gives a one-day span, so logs older
            // than 24 hours before now are deleted.
            TimeSpan timeSpanOfOldLogs = new TimeSpan(0, 0, _configuration.Configuration.GarbageManager.LogsAge.GetValue());
            DateTime to = DateTime.Now - timeSpanOfOldLogs;
            
            CleanOldLogs(to);
        }

        /// <summary>
        /// Cleans old logs in database.
        /// </summary>
        public void CleanOldLogs(DateTime to)
        {
            // Every region gets the same cutoff, and each region's collections are deleted through
            // its own database-region object.
            foreach (LogServerDatabase.Region region in LogServerDb.Instance.GetAllRegions())
            {
                LogServerDbRegion dbRegion = LogServerDb.Instance.CreateDbRegion(region.RowNumber);

                dbRegion.DeleteOldCollections(to);
            }
        }

         /// <summary>
         /// Scheduler job that runs the plugin's TriggerClean each time the cron trigger fires. It
         /// catches every exception, writes it to the plugin log and sends it through AppLogClient,
         /// so a failed clean is not thrown to the scheduler.
         /// </summary>
         internal class GarbageCleanJob : ISchedulerJob
        {
            private string _jobName;
            protected ConfigurationProvider _configuration;
            protected GarbageManagerPlugin _plugin;

            public GarbageCleanJob(GarbageManagerPlugin plugin)
                : this(plugin, "GarbageCleanJob") 
            { 
                // Nothing to do here.
            }

            public GarbageCleanJob(GarbageManagerPlugin plugin, string jobName)
            {
                _plugin = plugin;
                _jobName = jobName;
                _configuration = new ConfigurationProvider();
            }

            #region ISchedulerJob Members

            /// <param name="context">Can be null, because event do not return execution context info.</param>
            public void Execute(object context)
            {
                try
                {
                    _plugin.TriggerClean();
                }
                catch (Exception ex)
                {
                    _plugin.WriteLog(ex);
                    AppLogClient.QuickSendException(ex);
                }
            }

            public string JobName
            {
                get { return _jobName; }
            }

            #endregion
        }
    }
}

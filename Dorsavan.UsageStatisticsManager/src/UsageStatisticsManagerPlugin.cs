/*
 * Uploads usage statistics on a cron schedule. Run reads the cron pattern from configuration,
 * registers a Job with a cron trigger on a scheduler, sends once straight away, and then blocks
 * until the plugin's die signal before disposing the scheduler. Each Job execution calls
 * TriggerSend. TriggerSend skips the upload when the GUI run counter is zero. Otherwise it builds
 * a UsageStatisticsData from the SQLite database, the licence utilities and configuration
 * counters, and hands it to StatisticsSender.SendChangedPerDay. Exceptions from a send are caught
 * and reported inside Job.Execute and do not reach Run.
 */
namespace Dorsavan.UsageStatisticsManager
{
    using System;
    using Dorsavan.Configuration.Provider;
    using Dorsavan.ServicePluginManager;
    using Dorsavan.Scheduler;
    using Dorsavan.Scheduler.Triggers;
    using Talderia.Dorsavan.DataLayer;
    using Dorsavan.AppLog;
    using Dorsavan.UsageStatisticsManager.UsageStatistics;

    public class UsageStatisticsManagerPlugin : LicenceDependentPlugin
    {
        private IConfigurationProvider _configuration;
        
        public UsageStatisticsManagerPlugin()
            : this(new ConfigurationProvider())
        {
        }

        /// <summary>
        /// The parameterless constructor passes a new ConfigurationProvider here. This one lets the
        /// caller supply the configuration source used for the cron pattern, the counters and the
        /// database connection string.
        /// </summary>
        public UsageStatisticsManagerPlugin(IConfigurationProvider configurationProvider)
        {
            ModuleName = "UsageStatisticsManager";
            _configuration = configurationProvider;
        }

        public override void Run(object objParam)
        {
            this.WriteLog("UsageStatisticsManagerPlugin.DoWorkInternal() start");

            //load scheduled at time
            string cronPattern = _configuration.Configuration.UsageStatisticsManager.SendCron.GetValue();

            //-- Job and trigger creation 
            IScheduler scheduler = null;
            try
            {
                // If GetScheduler throws, scheduler stays null, so the null check in finally skips
                // Dispose. Once it is assigned, the scheduler is disposed however the try block
                // ends.
                scheduler = SchedulerFactory.GetScheduler(null);
                Job sendJob = new Job(this);
                ITrigger sendTrigger = TriggerFactory.CreateCronTrigger("triggerCronStatistics", cronPattern);
                scheduler.ScheduleJob(sendJob, sendTrigger);

                // One send happens at startup, before waiting for the first cron firing. It runs
                // through the job, which logs and reports a failure, so the scheduler stays alive.
                sendJob.Execute(null);

                // This thread waits here while the scheduler fires the cron trigger in the
                // background. Scheduled sends stop only when the finally block disposes the
                // scheduler.
                this.DieSignal.WaitOne();
                this.WriteLog("UsageStatisticsManagerPlugin.DoWorkInternal() die set");
            }
            finally
            {
                if (scheduler != null)
                {
                    scheduler.Dispose();
                }
            }
            this.WriteLog("UsageStatisticsManagerPlugin.DoWorkInternal() end");
        }

        public void TriggerSend()
        {
            this.WriteLog("UsageStatisticsManagerPlugin.TriggerSend() start");

            // no info, no statistics
            int counter = _configuration.AppData.Gui.Statistics.RunCounter.GetValue();
            // A zero counter means there is nothing to report. Returning here also keeps GetData
            // from dividing the total run time by a zero RunGuiCounter.
            if (counter == 0)
            {
                this.WriteLog("UsageStatisticsManagerPlugin.TriggerSend() no statistics");
                return;
            }

            UsageStatisticsData data = this.GetData();
            this.WriteLog("UsageStatisticsManagerPlugin.TriggerSend() data obtained");

            StatisticsSender sender = new StatisticsSender(_configuration);
            sender.SendChangedPerDay(data);
            this.WriteLog("UsageStatisticsManagerPlugin.TriggerSend() end");
        }

        private UsageStatisticsData GetData()
        {
            this.WriteLog("UsageStatisticsManagerPlugin.GetData() start");
            // retrieve data from db
            SQLiteDataProvider provider = new SQLiteDataProvider(_configuration.Local.Data2Db.WaDbConnectionString.GetValue(), new Talderia.Dorsavan.Interfaces.DateTimeProvider());
            RuleResult statistics = provider.GetStatistics();

            UsageStatisticsData data = new UsageStatisticsData();
            var installDate = global::Licence.LicenceUtils.GetProductInstallDateFromRegistry();
            // The registry string is parsed with the invariant culture. A value that does not
            // parse throws FormatException, which propagates out of TriggerSend to Job.Execute,
            // where it is logged and reported.
            data.InstallDate = DateTime.Parse(installDate, System.Globalization.CultureInfo.InvariantCulture);
            data.LicenceState = ToLicenceStateAdvanced(global::Licence.LicenceUtils.GetLicenceInfo().LicenceState);

            data.RunGuiCounter = _configuration.AppData.Gui.Statistics.RunCounter.GetValue();
            TimeSpan time = _configuration.AppData.Gui.Statistics.RunTimeTotal.GetValue();
            // The average is the total ticks divided by the run count, using integer division that
            // truncates. For example, a total of 10 hours over 4 runs gives 2 hours 30 minutes.
            data.RunGuiAverageTime = new TimeSpan(time.Ticks / data.RunGuiCounter);

            // This counts the entries returned by GetComputers, not individual log records.
            data.LogsFromComputers = provider.GetComputers().Count;

            // All counts come from the single RuleResult read above. Only the user-set domain rule
            // also carries a neutral count.
            data.DomainRule.PositiveCount = statistics.DomainPositiveCount;
            data.DomainRule.NegativeCount = statistics.DomainNegativeCount;
            data.AppRule.PositiveCount = statistics.AppPositiveCount;
            data.AppRule.NegativeCount = statistics.AppNegativeCount;
            data.DomainUserRule.PositiveCount = statistics.DomainSetByUserPositiveCount;
            data.DomainUserRule.NegativeCount = statistics.DomainSetByUserNegativeCount;
            data.DomainUserRule.NeutralCount = statistics.DomainSetByUserNeutralCount;

            data.InstallId = global::Licence.LicenceUtils.GetInstallId();
            this.WriteLog("UsageStatisticsManagerPlugin.GetData() end");
            return data;
        }

        /// <summary>
        /// The service's licence states have other numbers than Licence.LicenceState: each is
        /// mapped by its meaning.
        /// </summary>
        private static ELicenceStateAdvanced ToLicenceStateAdvanced(global::Licence.LicenceState state)
        {
            switch (state)
            {
                case global::Licence.LicenceState.TRIAL: return ELicenceStateAdvanced.Trial;
                case global::Licence.LicenceState.EXPIRED_TRIAL: return ELicenceStateAdvanced.ExpiredTrial;
                case global::Licence.LicenceState.SALES: return ELicenceStateAdvanced.Sales;
                case global::Licence.LicenceState.EXPIRED_SALES: return ELicenceStateAdvanced.ExpiredSales;
                case global::Licence.LicenceState.FULL: return ELicenceStateAdvanced.Full;
                case global::Licence.LicenceState.EXPIRED_FULL: return ELicenceStateAdvanced.ExpiredFull;
                // Any LicenceState value other than the six listed cases is reported as Expired30.
                default: return ELicenceStateAdvanced.Expired30;
            }
        }

        internal class Job : ISchedulerJob
        {
            private string _jobName;
            protected ConfigurationProvider _configuration;
            protected UsageStatisticsManagerPlugin _plugin;

            public Job(UsageStatisticsManagerPlugin plugin) :
                this(plugin, "SendUsageStatisticsJob") { }

            public Job(UsageStatisticsManagerPlugin plugin, string jobName)
            {
                _plugin = plugin;
                _jobName = jobName;
                _configuration = new ConfigurationProvider();
            }

            /// <summary>
            /// The context argument is not used, and Run passes null for the startup send.
            /// </summary>
            public void Execute(object context)
            {
                try
                {
                    // TriggerSend runs on the scheduler's call, and once for the startup send in
                    // Run.
                    _plugin.TriggerSend();
                }
                catch (Exception e)
                {
                    _plugin.WriteLog(e);
                    AppLogClient.QuickSendException(e);
                }
            }

            /// <summary>
            /// The name comes from the constructor and defaults to "SendUsageStatisticsJob".
            /// </summary>
            public string JobName { get { return _jobName; } }
        }
    }
}

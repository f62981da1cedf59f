/*
 * Runs the plugin's setup tasks: a one-time first-run event, plus three retried tasks that send
 * installation info, register the installation and download web categories into a database. Each
 * retried task is wrapped in a MustSuccessJob, which runs it once after a short first delay and
 * keeps rescheduling it after a long delay until it returns true or the job is stopped. Start arms
 * these jobs only when the rank is "master" and the step is not yet done. A job subscribed in
 * Start also runs again whenever its configuration item signals a change. Stop detaches all three
 * jobs.
 */
using Dorsavan.Configuration.Provider;
using Dorsavan.Constants;
using System;
using System.IO;
using System.Timers;

namespace Dorsavan.Operator
{
    public class OperatorPlugin : ServicePluginManager.PluginCore
    {
        /// <summary>
        /// Retry wrapper around a bool-returning task. Start only subscribes to change
        /// notifications, while Run also schedules an attempt. With the plugin's constants, the
        /// first try comes after 1000 and retries come every 3,600,000 (1000 * 60 * 60), in
        /// whatever unit DelayedJob uses.
        /// </summary>
        private class MustSuccessJob
        {
            public bool IsDoing
            {
                get;
                protected set;
            }

            private Dorsavan.Configuration.IConfigurationChangedNotifier _notifier;
            private Dorsavan.Configuration.Provider.BoolItem _conditionItem;
            private System.Func<bool> _job;
            private double _delay;
            private double _firstDelay;
            /// <summary>
            /// Keeping the item means a change notification runs the job only while the item reads
            /// true. The other constructor leaves _conditionItem null, so there every change runs
            /// the job.
            /// </summary>
            public MustSuccessJob(System.Func<bool> job, double delay, double firstDelay, Dorsavan.Configuration.Provider.BoolItem conditionItem)
                : this(job, delay, firstDelay, conditionItem.GetChangedNotifier())
            {
                _conditionItem = conditionItem;
            }

            private Dorsavan.Constants.DelayedJob _timer = new Dorsavan.Constants.DelayedJob();
			public MustSuccessJob(System.Func<bool> job, double delay, double firstDelay, Configuration.IConfigurationChangedNotifier changedNotifier)
			{
				// The elapsed handler is attached once per instance. Start and Stop only add and
				// remove the notifier subscription.
				_timer.Elapsed += new System.Timers.ElapsedEventHandler(_timer_Elapsed);
				
				_job = job;
				_delay = delay;
				_firstDelay = firstDelay;
                _notifier = changedNotifier;
			}

			public void Start()
			{
				// The guard keeps Start idempotent. Without it, a second call would add a second
				// handler and each change would call Run twice.
				if (IsDoing) { return; }
				IsDoing = true;

				_notifier.ChangeEvent += new System.EventHandler<Configuration.ConfigurationChangedEventArgs>(_notifier_ChangeEvent);
			}

            public void Run()
            {
                // Run works on a stopped job by subscribing it first, so the retry loop and the
                // change subscription always exist together.
                if (!IsDoing) { Start(); }
                _timer.Run(_firstDelay);
            }

            public void Stop()
            {
                if (!IsDoing) { return; }
                // Removing a freshly built delegate still detaches the handler added in Start,
                // because delegates compare equal by target and method.
                _notifier.ChangeEvent -= new System.EventHandler<Configuration.ConfigurationChangedEventArgs>(_notifier_ChangeEvent);
                _timer.Stop();

                IsDoing = false;
            }

			/// <summary>
			/// An exception counts as a failure and leads to a retry like a false result. Retries
			/// are rescheduled only while IsDoing, so a Stop during an attempt ends the chain.
			/// After a success nothing is scheduled, but the change subscription stays active.
			/// </summary>
			private void _timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
			{
                bool success = false;
				try
				{
					success = _job();
				}
				catch (System.Exception ex)
				{
                    WriteLog(ex);
                    AppLog.AppLogClient.QuickSendException(ex);
				}
				
                if (IsDoing && !success)
				{
					_timer.Run(_delay);
				}
			}

            private void _notifier_ChangeEvent(object sender, Configuration.ConfigurationChangedEventArgs e)
            {
                if (_conditionItem != null && !_conditionItem.GetValue()) { return; }
                Run();
            }

            public void WriteLog(params object[] objParams)
            {
                LogUtils.WriteLog(GetType().Name, objParams);
            }
        }

        #region Const

        private const double INSTALLINFOJOB_FIRSTTRY_TIMEOUT = 1000;
        private const double INSTALLINFOJOB_TRY_TIMEOUT = 1000 * 60 * 60;

        private const double REGISTERINSTALLATIONJOB_FIRSTTRY_TIMEOUT = 1 * 1000;
        private const double REGISTERINSTALLATIONJOB_TRY_TIMEOUT = 1000 * 60 * 60;

        private const double DOWNLOADCATEGORIESJOB_FIRSTTRY_TIMEOUT = 1000;
        private const double DOWNLOADCATEGORIESJOB_TRY_TIMEOUT = 1000 * 60 * 60;

        /// <summary>
        /// Passed to WaitForStart as the limit for waiting on the running state.
        /// </summary>
        private const int DORSAVAN_RUNNING_TIMEOUT = 30;

        #endregion

        #region Variables

        private Dorsavan.Configuration.Provider.IConfigurationProvider _configuration;
        private Cloud.WebCategoriesClient _webCategoriesClient;

        private MustSuccessJob _installInfoJob;
        private MustSuccessJob _registerInstallationJob;
        private MustSuccessJob _downloadCategoriesJob;

        #endregion

        #region Constructor

        public OperatorPlugin()
            : this(new ConfigurationProvider())
        {

        }

        /// <summary>
        /// All three jobs are always built, so Stop can call them unconditionally. The categories
        /// client exists only when AS3Bucket is non-empty, and Start arms the download job only in
        /// that case.
        /// </summary>
        public OperatorPlugin(Dorsavan.Configuration.Provider.IConfigurationProvider configuration)
        {
            this.ModuleName = "OperatorPlugin";
            this._configuration = configuration;

            // This uses the notifier constructor, so any change of InstallStatus reruns the job
            // regardless of the new value.
            _installInfoJob = new MustSuccessJob(SendInstallationInfo, INSTALLINFOJOB_TRY_TIMEOUT, INSTALLINFOJOB_FIRSTTRY_TIMEOUT, this._configuration.Local.Setup.InstallStatus.GetChangedNotifier());
            _registerInstallationJob = new MustSuccessJob(RegisterInstallationInfo, REGISTERINSTALLATIONJOB_TRY_TIMEOUT, REGISTERINSTALLATIONJOB_FIRSTTRY_TIMEOUT, this._configuration.Local.Setup.TryRegisterAgain);
            _downloadCategoriesJob = new MustSuccessJob(DowloadWebCategories, DOWNLOADCATEGORIESJOB_TRY_TIMEOUT, DOWNLOADCATEGORIESJOB_FIRSTTRY_TIMEOUT, this._configuration.AppData.Operator.DownloadWebCategories);

            if(!string.IsNullOrEmpty(this._configuration.Configuration.WebCategories.AS3Bucket.GetValue()))
            {
                _webCategoriesClient = new Cloud.WebCategoriesClient(this._configuration);
            }
        }
        #endregion

        #region PluginCore Method

        /// <summary>
        /// Each job is subscribed first and then run only if its setting already calls for it. For
        /// example, with InstallStatus 0 the install info job waits for a change instead of trying
        /// now. Other ranks arm no jobs.
        /// </summary>
        public override int Start()
        {
            string rank = this._configuration.Configuration.Common.Rank.GetValue();

            if (this._configuration.Local.Common.FirstRun.GetValue())
            {
                // Queued on the thread pool so that waiting for the running state does not hold up
                // Start.
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(SendFirstRun));
            }

            if(rank == "master")
            {
                if (!Installation.InstallInfo.IsInstallationInfoSent)
                {
                    this._installInfoJob.Start();
                    if (this._configuration.Local.Setup.InstallStatus.GetValue() != 0)
                    {
                        _installInfoJob.Run();
                    }
                }

                if (!Installation.InstallInfo.IsRegistered)
                {
                    this._registerInstallationJob.Start();
                    if (this._configuration.Local.Setup.TryRegisterAgain.GetValue())
                    {
                        _registerInstallationJob.Run();
                    }
                }

                if (this._webCategoriesClient != null)
                {
                    this._downloadCategoriesJob.Start();
                    if (this._configuration.AppData.Operator.DownloadWebCategories.GetValue())
                    {
                        _downloadCategoriesJob.Run();
                    }
                }
            }

            return ErrorId.Success;
        }


        public override int Stop(bool join)
        {
            // Stop returns early for jobs that were never started. The join argument is not used
            // here.
            this._installInfoJob.Stop();
            this._registerInstallationJob.Stop();
            this._downloadCategoriesJob.Stop();

            return ErrorId.Success;
        }

        #endregion

        #region Private Method

        /// <summary>
        /// FirstRun is cleared only after the event is sent. If the running state is not reached
        /// within the timeout, the flag stays true and the next Start tries again. Exceptions are
        /// logged here, since nothing above a pool thread would catch them.
        /// </summary>
        private void SendFirstRun(object o)
        {
            try
            {
                WriteLog("SendFirstRun() start");
                ServiceState.ServiceState dorsavanRunningState = new ServiceState.ServiceState();
                if (dorsavanRunningState.WaitForStart(ServiceState.DORSAVAN.DORSAVAN_RUNNING, DORSAVAN_RUNNING_TIMEOUT))
                {
                    SystemCommunication.CommunicationFactory.SendEvent(new SystemCommunication.OperationEvent(AppEvents.EventFactory.EVENT_ID.FIRST_RUN, null));
                    this._configuration.Local.Common.FirstRun.SetValue(false);
                }

                WriteLog("SendFirstRun() end");
            }
            catch (Exception ex)
            {
                WriteLog(ex);
                AppLog.AppLogClient.QuickSendException(ex);
            }
        }

        /// <summary>
        /// Success means the DownloadWebCategories flag reads false afterwards. On an empty buffer,
        /// the result is true only if the flag was already false, and otherwise the job retries
        /// later. Exceptions from the download, decompression or update reach _timer_Elapsed and
        /// cause a retry.
        /// </summary>
        private bool DowloadWebCategories()
        {
            WriteLog("DowloadWebCategories() start");
		
            byte[] compressedBuff = this._webCategoriesClient.GetWebCategories();
			if (compressedBuff.Length == 0)
			{
				WriteLog("DowloadWebCategories() no data");
				return !this._configuration.AppData.Operator.DownloadWebCategories.GetValue();
			}

            // GetTempFileName creates an empty file, which the FileStream below overwrites through
            // FileMode.Create.
            String temporaryUpdatedDatabasePath = System.IO.Path.GetTempFileName();
            try
            {
                using (MemoryStream compressedData = new MemoryStream(compressedBuff))
                {
                    using (System.IO.FileStream uncompressedFile = new System.IO.FileStream(temporaryUpdatedDatabasePath, FileMode.Create))
                    {
                        Utils.Compress.Compression.Decompress(compressedData, uncompressedFile);
                    }
                }

                UpdateWebCategories.UpdateCategory webCategoryUpdater = new UpdateWebCategories.UpdateCategory(this._configuration.Local.Data2Db.WaDbConnectionString.GetValue());
                webCategoryUpdater.UpdateDb(temporaryUpdatedDatabasePath);

                // Clearing the flag marks the update done, which makes the final return true.
                this._configuration.AppData.Operator.DownloadWebCategories.SetValue(false);
            }
            finally
            {
                // Deleted also when the decompression or the update throws.
                System.IO.File.Delete(temporaryUpdatedDatabasePath);
            }

            WriteLog("DowloadWebCategories() end");

            return !this._configuration.AppData.Operator.DownloadWebCategories.GetValue();
        }

        /// <summary>
        /// The persisted InstallInfoSent setting short-circuits the send. Otherwise the static flag
        /// is reset, and the result is read from it after the call. The job therefore counts as
        /// done only if SendInstallationInformation leaves the flag true.
        /// </summary>
        private bool SendInstallationInfo()
        {
            if (this._configuration.Local.Setup.InstallInfoSent.GetValue())
            {
                Installation.InstallInfo.IsInstallationInfoSent = true;
            }

            if (Installation.InstallInfo.IsInstallationInfoSent)
            {
                return true;
            }

            Installation.InstallInfo.IsInstallationInfoSent = false;
            global::Licence.LicenceUtils.SendInstallationInformation(this._configuration.Local.Setup.InstallStatus.GetValue());
            return Installation.InstallInfo.IsInstallationInfoSent;
        }

        /// <summary>
        /// Same pattern as SendInstallationInfo, with the registered flag as the result.
        /// </summary>
        private bool RegisterInstallationInfo()
        {
            if (Installation.InstallInfo.IsRegistered)
            {
                return true;
            }

            Installation.InstallInfo.IsRegistered = false;
            global::Licence.LicenceUtils.Register(this._configuration.Local.Common.Email.GetValue());
            return Installation.InstallInfo.IsRegistered;
        }

        #endregion
    }
}

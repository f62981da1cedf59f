/*
 * Runs the service's worker on its own thread, but only while the licence check passes, and
 * restarts it after licence configuration changes. Start checks the licence and launches a
 * WorkerClass thread. Stop sets that worker's DieSignal and joins the thread. The constructor
 * routes change events for the licence pattern into the delayer, whose Elapsed event calls
 * Restart, which runs Stop and then Start. Start, Stop and Restart all lock this instance, so a
 * restart never overlaps a service start or stop.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Timers;

using Dorsavan.AppLog;
using Dorsavan.Configuration;
using Dorsavan.Configuration.Provider;
using Dorsavan.Constants;
using Dorsavan.Licence;

using Thread = System.Threading.Thread;

namespace Dorsavan.SystemService
{
    internal class SystemService
    {
        private const int RESTART_CONFIGURATION_DELAY = 5000;
        /// <summary>
        /// Anchored at the start, so a name such as configuration.licence.x matches, but one with
        /// that text later in the name does not.
        /// </summary>
        private const string RESTART_CONFIGURATION = @"^configuration\.licence";

        private ConfigurationDelayedJob _delayer = new ConfigurationDelayedJob(RESTART_CONFIGURATION_DELAY);
        private Thread _workerThread;
        private WorkerClass _workerObject;
        private IConfigurationProvider _configuration;
        private IConfigurationChangedNotifier _changeNotifier;
        private bool _started; // set by Start, with or without a licence; cleared by Stop

        public SystemService() : this(new ConfigurationProvider())
        {}
       
        public SystemService(IConfigurationProvider configurationProvider)
        {
            this._configuration = configurationProvider;
            // Change events only feed the delayer; it is the delayer's Elapsed event, not the
            // change event itself, that triggers Restart.
            this._changeNotifier = this._configuration.ConfigurationPool.GetChangedNotifier(new Regex(RESTART_CONFIGURATION));
            this._changeNotifier.ChangeEvent += this._delayer.ConfigurationHandler;
            this._delayer.Elapsed += this._delayer_Elapsed;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Start()
        {
            WriteLog("SystemService.Start() start");
            this._started = true;

            // With an invalid licence no worker is created, so a later Stop finds both fields null
            // and only logs. _started stays true so that a licence change can still restart the
            // service.
            if (!LicenceChecker.IsValid())
            {
                return;
            }

            this._workerObject = new WorkerClass();
            this._workerThread = new Thread(this._workerObject.DoSomeWork);

            // start the thread
            this._workerThread.Start();

            WriteLog("SystemService.Start() end");
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Stop()
        {
            WriteLog("SystemService.Stop() start");
            this._started = false;

            // signal the thread to stop
            if (this._workerObject != null)
                this._workerObject.DieSignal.Set();

            // wait for the thread to die
            WriteLog("SystemService.Stop() join");
            if (this._workerThread != null)
            {
                // Blocks until DoSomeWorkMethod returns, which includes stopping and disposing the
                // plugins after DieSignal is set.
                this._workerThread.Join();
            }
            this._workerThread = null;
            this._workerObject = null;

            WriteLog("SystemService.Stop() end");
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Restart()
        {
            // Under the same lock as Start and Stop; a stopped service is not started again.
            if (!this._started)
                return;
            // The lock is this instance's Monitor, which is reentrant, so these nested
            // synchronized calls do not deadlock.
            this.Stop();
            this.Start();
        }

        private void _delayer_Elapsed(object sender, ElapsedEventArgs args)
        {
            // Exceptions from Restart are logged and reported here instead of propagating to
            // whatever raised the event.
            try
            {
                WriteLog("_delayer_Elapsed() start");

                this.Restart();

                WriteLog("_delayer_Elapsed() end");
            }
            catch (Exception e)
            {
                WriteLog(e);
                AppLogClient.QuickSendException(e);
            }
        }

        private void WriteLog(params object[] objParams)
        {
            LogUtils.WriteLog(this.GetType().Name, objParams);
        }
    }
}

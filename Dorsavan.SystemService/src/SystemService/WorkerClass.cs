/*
 * Body of the service's worker thread. It waits for the core service, reads the plugin list from
 * local configuration, and initialises and starts a PluginServer. It then blocks on DieSignal
 * until told to stop, and tears the plugins down. Failures at each stage are logged and reported
 * through AppLogClient; only a missing plugin list ends the thread before the wait. Service start
 * and stop app events are sent around the working period, and the running state is announced only
 * after the plugins have started.
 */
using System;
using System.Threading;

using Dorsavan.AppLog;
using Dorsavan.AppEvents;
using Dorsavan.Configuration.Provider;
using Dorsavan.Constants;
using Dorsavan.ServicePluginManager;
using Dorsavan.ServiceState;

using Thread = System.Threading.Thread;

namespace Dorsavan.SystemService
{
    internal class WorkerClass
    {
        /// <summary>
        /// Exposes the method as a ThreadStart so SystemService can pass it straight to a Thread
        /// constructor.
        /// </summary>
        public ThreadStart DoSomeWork { get { return DoSomeWorkMethod; } }

        // class to signal the worker that it should die
        public ManualResetEvent DieSignal = new ManualResetEvent(false);

        public void DoSomeWorkMethod()
        {
            try
            {
                WriteLog("SystemService - start");

                var state = new ServiceState.ServiceState();
                // On timeout the failure is only reported; the worker carries on and tries to
                // start the plugins anyway.
                if (!state.WaitForStart("DORSAVAN_CORE_SERVICE", 30)) // timeout 30s
                {
                    try
                    {
                        throw new TimeoutException("CoreService is not running.");
                    }
                    catch (Exception ex)
                    {
                        WriteLog(ex);
                        AppLogClient.QuickSendException(ex);
                    }
                }
                LogServiceStart();

                WriteLog("SystemService - CoreService bezi");

                var config = new ConfigurationProvider();
                string[] pluginNames = config.Local.SystemService.Clients.GetValue();

                WriteLog("SystemService - nacetl jsem konfiguraci");

                // Without a plugin list the thread returns before waiting on DieSignal, so a later
                // Stop's Join returns at once and Uninit never runs.
                if (pluginNames == null)
                {
                    try
                    {
                        throw new Exception("No plugins.");
                    }
                    catch (Exception ex)
                    {
                        WriteLog(ex);
                        AppLogClient.QuickSendException(ex);
                    }
                    return;
                }

                WriteLog("SystemService - plugin list", pluginNames.Length);
                var pluginServer = new PluginServer(pluginNames);

                // If Init or Start fails, the running notification is skipped but the wait below
                // is not, so Uninit still stops and disposes a partly started server.
                try
                {
                    pluginServer.Init();
                    WriteLog("SystemService - inicializace");

                    pluginServer.Start();
                    WriteLog("SystemService - start pluginu");

                    state.NotifyOfStart("DORSAVAN_RUNNING");
                    WriteLog("SystemService - notifikace");
                }
                catch (Exception e)
                {
                    WriteLog("SystemService - vyjimka ", e);
                    AppLogClient.QuickSendException(e);
                }

                // DieSignal is a manual-reset event that stays set, so a Stop that arrives while
                // the worker is still starting makes this wait return at once after startup.
                DieSignal.WaitOne();
                WriteLog("SystemService - signal k ukonceni");

                LogServiceStop();
                Uninit(pluginServer);
            }
            catch (Exception e)
            {
                WriteLog(e);
                AppLogClient.QuickSendException(e);
            }
        }

        private void Uninit(PluginServer pluginServer)
        {
            // If Stop throws, Dispose and the stop notification are skipped and the exception
            // reaches the outer catch of DoSomeWorkMethod.
            pluginServer.Stop();
            WriteLog("SystemService - stop pluginu");

            pluginServer.Dispose();
            var state = new ServiceState.ServiceState();
            state.NotifyOfStop("DORSAVAN_RUNNING");
            WriteLog("SystemService - dispose pluginu");
        }

        private void LogServiceStart()
        {
            try
            {
                // Event sending is best effort: a failure is logged and reported so it never
                // aborts the worker.
                using (var client = new AppLogClient())
                {
                    client.SendAppEvent((int)ApplBaseAppEvents.ServiceStart, null,
                                              new Property("Cp.SerName", @"SystemService"));
                }
            }
            catch (Exception e)
            {
                WriteLog("DoSomeWorkMethod() - " + e);
                AppLogClient.QuickSendException(e);
            }
        }

        private void LogServiceStop()
        {
            try
            {
                using (var client = new AppLogClient())
                {
                    client.SendAppEvent((int)ApplBaseAppEvents.ServiceStop, null,
                                              new Property("Cp.SerName", @"SystemService"));
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
                AppLogClient.QuickSendException(e);
            }
        }

        private void WriteLog(params object[] objParams)
        {
            LogUtils.WriteLog(@"SystemService.WorkerClass", objParams);
        }
    }
}

using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Text.RegularExpressions;

using Dorsavan.AppEvents;
using Dorsavan.Configuration;
using Dorsavan.Configuration.Provider;
using Dorsavan.Constants;
using Dorsavan.Constants.Wcf;
using Dorsavan.FileSystem;
using Dorsavan.Utils;
using System.Threading;

namespace Dorsavan.LogServer
{
    /// <summary> A log server. </summary>
    internal class LogServer
    {
        /// <summary>
        /// Static, so Start and Stop are serialized across every LogServer instance, including a
        /// restart raised on the delayer's timer thread.
        /// </summary>
        private static object _lock = new Object();

        // parameters
        /// <summary> The restart configuration delay. </summary>
        private const int RESTART_CONFIGURATION_DELAY = 5 * 1000;
        /// <summary> Size of the host message. </summary>
        private const int HOST_MESSAGE_SIZE = 2 * 1024 * 1024;

        // configuration control
        /// <summary> The restart configuration. </summary>
        private const string RESTART_CONFIGURATION = @"^configuration\.licence";
        
        /// <summary> The host. </summary>
        private ServiceHost _host;
        /// <summary> The file system. </summary>
        private IFileSystemProvider _fileSystem;
        /// <summary> The configuration. </summary>
        private IConfigurationProvider _configuration;
        /// <summary> The change notifier. </summary>
        private IConfigurationChangedNotifier _changeNotifier;
        /// <summary> The delayer. </summary>
        private ConfigurationDelayedJob _delayer = new ConfigurationDelayedJob(RESTART_CONFIGURATION_DELAY);
        
        /// <summary> Default constructor. </summary>
        public LogServer() : this(new FileSystemProvider(), new ConfigurationProvider())
        {
        }

        /// <summary> Constructor. </summary>
        /// <param name="fileSystemProvider"> The file system provider. </param>
        /// <param name="configurationProvider"> The configuration provider. </param>
        public LogServer(IFileSystemProvider fileSystemProvider, IConfigurationProvider configurationProvider)
        {
            _fileSystem = fileSystemProvider;
            _configuration = configurationProvider;

            // Licence changes go through the delayer, so the restart comes 5000 ms later on a
            // timer thread rather than inside the change notification.
            _changeNotifier = _configuration.ConfigurationPool.GetChangedNotifier(new Regex(RESTART_CONFIGURATION));
            _changeNotifier.ChangeEvent += _delayer.ConfigurationHandler;
            _delayer.Elapsed += new System.Timers.ElapsedEventHandler(_delayer_Elapsed);
        }

        /// <summary> Starts this object. </summary>
        public void Start()
        {
            try
            {
                lock (_lock)
                {
                    // A failed recovery is logged and startup goes on, so unfinished logs never
                    // keep the host from opening.
                    WriteLog("Starting service");
                    try
                    {
                        // recovery of unproperly finished region files
                        new LogRecovery().RecoveryLogs();
                    }
                    catch (Exception ex)
                    {
                        Utils.LogUtils.LogLost(ex);
                        WriteLog(ex);
                    }

                    // The host must exist first, because every event is delivered through its
                    // singleton instance.
                    CreateHost();
                    LogServiceStart();

                    Dorsavan.ServiceState.ServiceState state = new Dorsavan.ServiceState.ServiceState();
                    state.NotifyOfStart("DORSAVAN_LOG_SERVER");

                    // log system events if licence is ok
                    if(Licence.LicenceChecker.IsValid())
                    {
                        LogSystemStart();
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged here and rethrown so the caller still sees the failure.
                WriteLog(ex);
                throw;
            }
        }

        /// <summary> Stops this object. </summary>
        public void Stop()
        {
            // The timeout is read from the host, so Start must have created it.
            Stop(_host.CloseTimeout);
        }

        /// <summary> Stops this object. </summary>
        /// <param name="timeout"> The timeout. </param>
        public void Stop(TimeSpan timeout)
        {
            try
            {
                lock (_lock)
                {
                    WriteLog("LogServer.Stop() start");

                    // log system events if licence is ok
                    if (Licence.LicenceChecker.IsValid())
                    {
                        LogSystemEnd();
                    }

                    WriteLog("LogServer.Stop() state change");
                    Dorsavan.ServiceState.ServiceState state = new Dorsavan.ServiceState.ServiceState();
                    state.NotifyOfStop("DORSAVAN_LOG_SERVER");

                    WriteLog("LogServer.Stop() log service end");
                    LogServiceEnd();

                    WriteLog("LogServer.Stop() destroy host");
                    DestroyHost(timeout);

                    WriteLog("LogServer.Stop() end");
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex);
                throw;
            }
        }

        /// <summary> Restarts this object. </summary>
        public void Restart()
        {
            // Stop and Start each take the lock on their own. The host is closed and a new
            // LogServerService instance replaces the old one.
            Stop();
            Start();
        }

        /// <summary> Suspends this object. </summary>
        public void Suspend()
        {
            try
            {
                // Pushes the running instance's buffered data out before a suspend; failures are
                // logged and rethrown.
                ILogServerService server = (ILogServerService)_host.SingletonInstance;
                server.FlushData(AppEventType.None, 0);
            }
            catch (Exception ex)
            {
                WriteLog(ex);
                throw;
            }
        }

        /// <summary> Resumes this object. </summary>
        public void Resume()
        {
        }

        /// <summary> Handles the elapsed event of the delayer. </summary>
        /// <param name="sender"> Source of the event. </param>
        /// <param name="args">   Information describing the elapsed event. </param>
        private void _delayer_Elapsed(object sender, System.Timers.ElapsedEventArgs args)
        {
            try
            {
                WriteLog("_delayer_Elapsed() start");

                // This runs on a timer thread, so exceptions are logged and not rethrown; a failed
                // restart leaves the server wherever Stop or Start stopped.
                Restart();

                WriteLog("_delayer_Elapsed() end");
            }
            catch (Exception ex)
            {
                WriteLog(ex);
                Utils.LogUtils.LogLost(ex);
            }
        }

        /// <summary> Writes a log. </summary>
        /// <param name="objParams"> Additional parameters. </param>
        public void WriteLog(params object[] objParams)
        {
            Constants.LogUtils.WriteLog(GetType().Name, objParams);
        }

        /// <summary>
        /// Logs the service start
        /// </summary>
        private void LogServiceStart()
        {
            var logProps = Utils.LogUtils.GetCommonEventProperties();
            logProps.Add(new Dorsavan.AppEvents.Property("Cp.SerName", "LogServer"));

            var log = (ILogServerService)_host.SingletonInstance;
            log.ReceiveEvent(new Dorsavan.AppEvents.AppEvent(
                AppEventType.Log,
                (int)AppEventStatusCode.Log.ServiceStart,
                null,
                logProps.ToArray()));
        }

        /// <summary>
        /// Logs the service end
        /// </summary>
        private void LogServiceEnd()
        {
            var logProps = Utils.LogUtils.GetCommonEventProperties();
            logProps.Add(new Dorsavan.AppEvents.Property("Cp.SerName", "LogServer"));

            var log = (ILogServerService)_host.SingletonInstance;
            log.ReceiveEvent(new Dorsavan.AppEvents.AppEvent(
                AppEventType.Log,
                (int)AppEventStatusCode.Log.ServiceEnd,
                null,
                logProps.ToArray()));
        }

        /// <summary>
        /// Logs the system start
        /// </summary>
        private void LogSystemStart()
        {
            var logProps = Utils.LogUtils.GetCommonEventProperties();
            
            var log = (ILogServerService)_host.SingletonInstance;
            log.ReceiveEvent(new Dorsavan.AppEvents.AppEvent(
                AppEventType.DORSAVANTrayStart,
                (int)AppEventStatusCode.DORSAVANTrayStart.SystemStart,
                null,
                logProps.ToArray()));
        }

        /// <summary>
        /// Logs the system end
        /// </summary>
        private void LogSystemEnd()
        {
            var logProps = Utils.LogUtils.GetCommonEventProperties();

            var log = (ILogServerService)_host.SingletonInstance;
            log.ReceiveEvent(new Dorsavan.AppEvents.AppEvent(
                AppEventType.DORSAVANTrayStart,
                (int)AppEventStatusCode.DORSAVANTrayStart.SystemEnd,
                null,
                logProps.ToArray()));
        }

        /// <summary>
        /// Logs the system suspend
        /// </summary>
        private void LogSystemSuspend()
        {
            var logProps = Utils.LogUtils.GetCommonEventProperties();

            var log = (ILogServerService)_host.SingletonInstance;
            log.ReceiveEvent(new Dorsavan.AppEvents.AppEvent(
                AppEventType.DORSAVANTrayStart,
                (int)AppEventStatusCode.Sleep.SystemEnter,
                null,
                logProps.ToArray()));
        }

        /// <summary>
        /// Logs the system resume
        /// </summary>
        private void LogSystemResume()
        {
            var logProps = Utils.LogUtils.GetCommonEventProperties();

            var log = (ILogServerService)_host.SingletonInstance;
            log.ReceiveEvent(new Dorsavan.AppEvents.AppEvent(
                AppEventType.DORSAVANTrayStart,
                (int)AppEventStatusCode.Sleep.SystemExit,
                null,
                logProps.ToArray()));
        }

        /// <summary>
        /// Creates the host
        /// </summary>
        private void CreateHost()
        {
            // A second Start closes the previous host before opening a new one.
            DestroyHost();
            
            // net.pipe on Windows, net.tcp on 127.0.0.1 under Mono (WcfObject decides).
            Uri baseAddress = WcfObject.GetLocalAddress("LogServerService", WcfObject.LOG_SERVER_PORT);

            // WCF can host a ready-made instance only for a single-instance service; the logging
            // helpers reach that instance through SingletonInstance. No base addresses are given
            // because the endpoint address is absolute.
            _host = new ServiceHost(new LogServerService(), new Uri[0] { });

            // For buffered transfer WCF requires MaxBufferSize to equal MaxReceivedMessageSize, so
            // all three get the same size.
            var binding = WcfObject.GetLocalBinding(HOST_MESSAGE_SIZE);
            _host.AddServiceEndpoint(typeof(ILogServerService), binding, baseAddress);

            // for exceptions
            ServiceDebugBehavior debug = _host.Description.Behaviors.Find<ServiceDebugBehavior>();
            if(debug == null)
            {
                debug = new ServiceDebugBehavior();
                debug.IncludeExceptionDetailInFaults = true;
                _host.Description.Behaviors.Add(debug);
            }
            else
            {
                debug.IncludeExceptionDetailInFaults = true;
            }
            
            _host.Open();
        }

        /// <summary>
        /// Destroys the host
        /// </summary>
        private void DestroyHost()
        {
            if(_host != null)
            {
                DestroyHost(_host.CloseTimeout);
            }
        }

        /// <summary>
        /// Destroys the host
        /// </summary>
        /// <param name="timeout">Timeout for closing the host </param>
        private void DestroyHost(TimeSpan timeout)
        {
            if (_host != null)
            {
                // Closing the host does not dispose an instance the caller supplied, so it is
                // disposed here. Clearing the field turns later DestroyHost calls into no-ops.
                // A host whose Open failed is faulted, and Close would throw on it: it is aborted.
                if (_host.State == CommunicationState.Faulted)
                {
                    _host.Abort();
                }
                else
                {
                    _host.Close(timeout);
                }
                ((IDisposable)_host.SingletonInstance).Dispose();
                _host = null;
            }
        }
    }
}

/*
 * Sends operation events from this process to a local subscription server over WCF, and hands out
 * the process-wide event forwarder. A send first passes the licence check, then waits for the main
 * service to run. If that service never starts, the event is appended to a dated lost-events file
 * instead. Otherwise a proxy channel is made from one cached channel factory, and a communication
 * failure gets one retry after a fixed pause. The factory is guarded by a lock shared with its
 * disposal, and it is rebuilt whenever the subscription server is found not running.
 */
using Dorsavan.AppEvents;
using Dorsavan.Constants;
using Dorsavan.Constants.Wcf;
using Dorsavan.Licence;
using System;
using System.IO;
using System.ServiceModel;
using AppLog = Dorsavan.AppLog;
using Config = Dorsavan.Configuration;
using System.Threading;

namespace Dorsavan.SystemCommunication
{
    public static class CommunicationFactory
    {
        #region Private Fields

        /// <summary>
        /// Passed as the wait limit to WaitForStart when callers use the one-argument SendEvent
        /// overload.
        /// </summary>
        private const int DEFAULT_SEND_TIMEOUT = 30;
        /// <summary>
        /// Pause before the single retry that follows a CommunicationException.
        /// </summary>
        private const int DEFAULT_RETRY_TIMEOUT = 3000;  // ms
        /// <summary>
        /// Wait limit GetProxy gives the subscription server to start.
        /// </summary>
        private const int SUBSCRIPTIONSERVER_START_LIMIT = 30;

        /// <summary>
        /// Cached factory shared by all proxies; it is null until the first GetProxy and again
        /// after DisposeFactory, and it is only read or replaced under _factoryDisposableLock.
        /// </summary>
        private static WcfFactory<ISubscriptionServer> _factoryDisposable;

        #endregion Private Fields

        #region Public Methods

        public static EventForwarder GetForwarder()
        {
            return EventForwarder.Instance;
        }

        #region Log

        public static void WriteLog(params object[] objParams)
        {
            LogUtils.WriteLog("CommunicationFactory", objParams);
        }

        #endregion Log

        public static void SendEvent(OperationEvent operationEvent)
        {
            SendEvent(operationEvent, DEFAULT_SEND_TIMEOUT);
        }

        /// <summary>
        /// Null is rejected before the licence check, so a null event throws even without a
        /// licence. With an invalid licence the event is dropped silently: it is neither sent nor
        /// written to the lost file.
        /// </summary>
        public static void SendEvent(OperationEvent operationEvent, int timeout)
        {
            if (operationEvent == null)
            {
                throw new ArgumentNullException("operationEvent");
            }

            if (!LicenceChecker.IsValid())
            {
                return;
            }
            SendEventIntern(operationEvent, timeout);
        }

        /// <summary>
        /// The send past the licence check.
        /// </summary>
        internal static void SendEventIntern(OperationEvent operationEvent, int timeout)
        {
            WriteLog("SendEvent() start; event id", operationEvent.Id);

            ServiceState.ServiceState serviceState = new ServiceState.ServiceState();

            // The call waits, for at most timeout, only when the main service is not already
            // running.
            if (!serviceState.IsRunning("DORSAVAN_RUNNING"))
            {
                // If the service does not start within the limit, nothing is sent and the event
                // goes only to the lost file.
                if (!serviceState.WaitForStart("DORSAVAN_RUNNING", timeout))
                {
                    // no backup, log only
                    LogLost(operationEvent);
                    return;
                }
            }

            WriteLog("SendEvent() send to proxy");
            try
            {
                // Each send takes a fresh channel from the cached factory and disposes it at once;
                // the factory itself stays cached.
                using (WcfObject<ISubscriptionServer> proxyDisposable = GetProxy())
                {
                    proxyDisposable.Base.ReceiveEvent(operationEvent);
                }
            }
            catch (CommunicationException ex)
            {
                WriteLog(ex);
                // After the pause exactly one more attempt is made on a new channel. A second
                // CommunicationException is not caught and reaches the caller, as does any other
                // exception type from the first attempt.
                Thread.Sleep(DEFAULT_RETRY_TIMEOUT);

                using (WcfObject<ISubscriptionServer> proxyDisposable = GetProxy())
                {
                    proxyDisposable.Base.ReceiveEvent(operationEvent);
                }
            }
            WriteLog("SendEvent() end");
        }

        /// <summary>
        /// Appends the event to lostOperationEvents.txt. The file sits in Lost\All under the
        /// configured log server database root, inside a folder named by the local date in
        /// yyyy-MM-dd form.
        /// </summary>
        private static void LogLost(OperationEvent operationEvent)
        {
            Config.Provider.ConfigurationProvider configurationProvider =
                new Config.Provider.ConfigurationProvider();
            string pathLostOutput = System.IO.Path.Combine(configurationProvider.Local.LogServerDatabase.RootPath.GetValue(), "Lost\\All");
            #region today
            string today = System.DateTime.Now.ToString("yyyy-MM-dd");
            pathLostOutput = System.IO.Path.Combine(pathLostOutput, today);
            #endregion
            string fileName = System.IO.Path.Combine(pathLostOutput, "lostOperationEvents.txt");
            // The header is written only when the day's folder is created. If the folder exists
            // but the file is gone, AppendAllText recreates the file without the header.
            if (!System.IO.Directory.Exists(pathLostOutput))
            {
                System.IO.Directory.CreateDirectory(pathLostOutput);
                File.WriteAllText(fileName, "<events>" + Environment.NewLine);
            }

            // Each event takes one line of the file, and no closing tag is ever written.
            string item = Utils.SerializeOperationEvent(operationEvent);

            File.AppendAllText(fileName, item + Environment.NewLine);
        }
        #endregion Public Methods

        #region Private Methods

        private static object _factoryDisposableLock = new object();

        /// <summary>
        /// The lock is held across the whole check-and-create, so concurrent callers share one
        /// factory. Monitor locks are re-entrant, so the nested DisposeFactory call, which takes
        /// the same lock, does not block.
        /// </summary>
        internal static WcfObject<ISubscriptionServer> GetProxy()
        {
            lock (_factoryDisposableLock)
            {
                var serviceState = new ServiceState.ServiceState();

                if (!serviceState.IsRunning("DORSAVAN_SUBSCRIPTION_SERVER"))
                {
                    // The cached factory is dropped whenever the server is found not running, so
                    // the one built below is new.
                    DisposeFactory();

                    if (!serviceState.WaitForStart("DORSAVAN_SUBSCRIPTION_SERVER", SUBSCRIPTIONSERVER_START_LIMIT))
                    {
                        // The timeout is thrown only so it can be logged and reported with a stack
                        // trace. Execution then continues and a factory and channel are still
                        // created, so a still-absent server shows up later, when the channel is
                        // used.
                        try
                        {
                            throw new TimeoutException("SubscriptionServer is not running.");
                        }
                        catch (Exception ex)
                        {
                            WriteLog(ex);
                            AppLog.AppLogClient.QuickSendException(ex);
                        }
                    }
                }

                if (_factoryDisposable == null)
                {
                    WriteLog("GetProxy() create factory");

                    var bindingSubscriptionServer = WcfObject.GetLocalBinding();
                    var addressSubscriptionServer = new EndpointAddress(WcfObject.GetLocalAddress("SubscriptionServer", WcfObject.SUBSCRIPTION_SERVER_PORT));

                    _factoryDisposable = WcfObject.GetFactory<ISubscriptionServer>
                        (new ChannelFactory<ISubscriptionServer>(bindingSubscriptionServer, addressSubscriptionServer));

                    // Both handlers only write to the log.
                    _factoryDisposable.Base.Closing += _channelFactory_Closing;
                    _factoryDisposable.Base.Closed += _channelFactory_Closed;
                    WriteLog("GetProxy() factory created");

                }
                WriteLog("GetProxy() state", _factoryDisposable.Base.State);

                // The caller owns the returned channel wrapper and must dispose it, as the using
                // blocks in this code do.
                return _factoryDisposable.CreateChannel();
            }
        }

        private static void _channelFactory_Closing(object sender, EventArgs e)
        {
            WriteLog("ChannelFactory.Closing()");
        }

        private static void _channelFactory_Closed(object sender, EventArgs e)
        {
            WriteLog("ChannelFactory.Closed()");
        }

        /// <summary>
        /// Called from outside as well as from GetProxy; afterwards the next GetProxy builds a new
        /// factory. A null field is skipped, so repeated calls do nothing more.
        /// </summary>
        public static void DisposeFactory()
        {
            WriteLog("DisposeFactory() start");

            lock (_factoryDisposableLock)
            {
                if (_factoryDisposable != null)
                {
                    _factoryDisposable.Dispose();
                    _factoryDisposable = null;
                }
            }
            WriteLog("DisposeFactory() end");
        }
        #endregion Private Methods
    }
}

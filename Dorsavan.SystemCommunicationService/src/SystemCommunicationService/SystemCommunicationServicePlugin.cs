using System;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using Dorsavan.Configuration.Provider;
using Dorsavan.AppLog;
using Dorsavan.Constants.Wcf;
using Dorsavan.SystemCommunication;
using Dorsavan.ServicePluginManager;
using Dorsavan.ServiceState;

namespace Dorsavan.SystemCommunicationService
{
    /// <summary>
    /// Stellt ein implementierung für den systemen internen Kommunikationsservice bereit.
    /// </summary>
    internal class SystemCommunicationServicePlugin : PluginCore
    {
        /// <summary>
        /// Zeitabstand in dem der Service den Host Status überprüft.
        /// </summary>
        private const int REFRESH_INTERVAL = 2000;
        
        /// <summary>
        /// Timeout in Sekunden für das Schließen des Hosts.
        /// </summary>
        private const int WCF_CLOSE_TIMEOUT = 1;
        
        #region Eigene Variablen
        /// <summary>
        /// Speichert das Configuration für die Verwendung durch mehreren Funktionen zwischen.
        /// </summary>
        private ConfigurationProvider _configuration = new ConfigurationProvider();

        /// <summary>
        /// Hält den gestarteten ServiceHost.
        /// </summary>
        private WcfObject<ServiceHost> _hostDisposable;
        #endregion

        /// <summary>
        /// Erstellt eine neue Instanz des SystemCommunicationServicePlugin
        /// </summary>
        public SystemCommunicationServicePlugin()
        {
            ModuleName = "SystemCommunicationServicePlugin";
        }

        #region PluginCore Members

        /// <summary>
        /// Initialisiert das ServicePlugin.
        /// </summary>
        /// <returns>0 für den Erfolgsfall.</returns>
        public override int Init()
        {
            int initResult = 0;
            // EventLog Eintrag um bei Protokollu helfen zu könen.
            WriteLog("Init() start");

                _hostDisposable = CreateHost();
            // Without a host the service has no endpoint, so Init does not report success.
            if (_hostDisposable == null)
                initResult = 1;

            // Zur Benachrichtigung was gerade im Hintergrund los ist ;-)
            var serviceState = new ServiceState.ServiceState();
            serviceState.NotifyOfStart("DORSAVAN_SUBSCRIPTION_SERVER");
            
            // EventLog Eintrag um bei Protokollu helfen zu könen.
            WriteLog("Init() end");

            return initResult;
        }

        /// <summary>
        /// Die eigentliche Arbeit des Plugins
        /// </summary>
        /// <param name="objParam">Parameter der nicht benutzt wird.</param>
        public override void Run(object objParam)
        {
            WriteLog("DoWorkInternal() start");
            
            // The body is empty because this loop only waits: WaitOne returns true once DieSignal
            // is set and false after each two-second timeout, so shutdown is seen within about
            // REFRESH_INTERVAL.
            for (bool terminate = false; !terminate; terminate = DieSignal.WaitOne(REFRESH_INTERVAL))
            {
            }

            WriteLog("DoWorkInternal() uninit");
            // Uninit runs only after the loop has ended, so the host stays open for the whole time
            // Run is waiting.
            Uninit();
            WriteLog("DoWorkInternal() end");
        }

        #endregion

        #region Host Funktionen

        /// <summary>
        /// Stoppt den Service.
        /// </summary>
        private void Uninit()
        {
            // Without a host (its creation failed) there is nothing to cancel or close, but the
            // stop notice is still sent.
            if (_hostDisposable != null)
                ((SubscriptionServer)_hostDisposable.Base.SingletonInstance).CancelSubscription ();

            WriteLog("DoWorkInternal() close host");
            var serviceState = new ServiceState.ServiceState();
            // The stop notice is sent before the host closes, so subscribers are told while the
            // endpoint still exists.
            serviceState.NotifyOfStop("DORSAVAN_SUBSCRIPTION_SERVER");
            // The close waits at most WCF_CLOSE_TIMEOUT seconds, here 1, so shutdown is not held
            // up by slow clients.
            if (_hostDisposable != null)
            {
                _hostDisposable.Base.Close ( new TimeSpan ( 0 , 0 , WCF_CLOSE_TIMEOUT ) );
                _hostDisposable.Dispose();
            }
        }

        /// <summary>
        /// Erstellt eine Verbindung zum SystemCommunication für die Aktualisierung der Status Daten
        /// </summary>
        /// <returns>Das Object welches  die Verbindung darstellt.</returns>
        private WcfObject<ServiceHost> CreateHost()
        {
            WriteLog("CreateHost() start");

            WcfObject<ServiceHost> host = null;
            try
            {
                var address = WcfObject.GetLocalAddress("SubscriptionServer", WcfObject.SUBSCRIPTION_SERVER_PORT);
                // No base addresses are given because the endpoint below uses a full address.
                host = Constants.Wcf.WcfObject.GetHost(new ServiceHost(new SubscriptionServer(), new Uri[] { }));
                // The local binding only takes connections from processes on this machine.
                host.Base.AddServiceEndpoint(typeof(ISubscriptionServer), WcfObject.GetLocalBinding(), address);

                ServiceDebugBehavior debug = host.Base.Description.Behaviors.Find<ServiceDebugBehavior>();
                // ServiceDebugBehavior may already be in the description, so it is changed there
                // rather than added a second time.
                if (debug == null)
                {
                    host.Base.Description.Behaviors.Add(new ServiceDebugBehavior() { IncludeExceptionDetailInFaults = true });
                }
                else
                {
                    debug.IncludeExceptionDetailInFaults = true;
                }

                // Open comes after all endpoints and behaviours are set, because the description
                // cannot change once the host is open.
                host.Base.Open();

                WriteLog("CreateHost() end");

                return host;
            }
            catch (Exception ex)
            {
                WriteLog(ex);
                AppLogClient.QuickSendException(ex);
                // On any failure the error is logged and sent, a host already made is released,
                // and null is returned instead of a host.
                if (host != null)
                    host.Dispose();
                return null;
            }
        }

        #endregion
    }
}

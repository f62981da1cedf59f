/*
 * Hosts one WcfServer instance as a WCF service over net.tcp on a fixed local port. The
 * constructors only store the providers, which are handed to the WcfServer created on each start.
 * Start closes any running host and builds a new one, so a second call restarts the endpoint.
 * CreateHost logs failures and sends them to the application log console, then returns null
 * instead of throwing, which leaves the starter stopped. Stop and Dispose share the _host field.
 */
using System;
using Dorsavan.FileSystem;
using System.ServiceModel;
using Dorsavan.Constants;
using Dorsavan.Configuration;
using Dorsavan.Configuration.Provider;


namespace Dorsavan.ClientManagementService
{
    public class WcfServerStarter : IDisposable
    {
        #region constants
        /// <summary>
        /// Fixed listening address; clients must dial this same port and path.
        /// </summary>
        private const string SERVICE_URL = "net.tcp://localhost:26523/wcfService";
        #endregion

        #region attributes
        /// <summary>
        /// Null while stopped or after CreateHost failed; Stop checks it before closing.
        /// </summary>
        private ServiceHost _host = null;

        private IFileSystemProvider _fileSystem = null;
        private IConfigurationProvider _configuration = null;
        private IWorkstationCommunicationSecurityProvider _workstationPassword = null;
        #endregion

        #region constructors
        public WcfServerStarter(IWorkstationCommunicationSecurityProvider workstationPasswordProvider)
            : this(new FileSystemProvider(), new ConfigurationProvider(), workstationPasswordProvider)
        {
        }

        public WcfServerStarter(IFileSystemProvider fileSystemProvider, IConfigurationProvider configurationProvider, IWorkstationCommunicationSecurityProvider workstationPasswordProvider)
        {
            _fileSystem = fileSystemProvider;
            _configuration = configurationProvider;
            _workstationPassword = workstationPasswordProvider;
        }
        #endregion

        #region Start / Stop
        public void Start()
        {
            // Closing an earlier host first keeps a repeated Start from binding the same port
            // twice; afterwards _host may still be null if creation failed.
            Stop();
            _host = CreateHost();
        }

        public void Stop()
        {
            if (_host != null)
            {
                _host.Close();
                _host = null;
            }
        }
        #endregion

        #region Create_Host
        private ServiceHost CreateHost()
        {
            try
            {
                Uri uri = new Uri(SERVICE_URL);
                this.WriteLog(SERVICE_URL);

                // ServiceHost(object) serves every call with this single instance, so WCF requires
                // the service class to allow single instance context mode.
                WcfServer server = new WcfServer(_fileSystem, _configuration, _workstationPassword);

                NetTcpBinding tcpBinding = new NetTcpBinding();
                tcpBinding.TransactionFlow = false;
                // No transport security, as the workstations (005) call it; their calls carry the
                // integrity value of the shared secret instead.
                tcpBinding.Security.Transport.ProtectionLevel = System.Net.Security.ProtectionLevel.EncryptAndSign;
                tcpBinding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;
                tcpBinding.Security.Mode = SecurityMode.None;
                // A connection that stays idle for 20 seconds is dropped by the service.
                tcpBinding.ReceiveTimeout = new TimeSpan(0, 0, 20);

                // Mono's transaction-flow element leaves an ambient transaction on the threads
                // that use the channel, which later database connections would join (see
                // WcfObject.GetLocalBinding); there the binding goes without it.
                System.ServiceModel.Channels.Binding binding = tcpBinding;
                if (Dorsavan.Constants.Wcf.WcfObject.IsMono)
                {
                    // Wrapping the binding copies its elements into a CustomBinding so one element
                    // can be removed; other runtimes use the NetTcpBinding unchanged, with
                    // TransactionFlow off.
                    var customBinding = new System.ServiceModel.Channels.CustomBinding(tcpBinding);
                    customBinding.Elements.Remove<System.ServiceModel.Channels.TransactionFlowBindingElement>();
                    binding = customBinding;
                }

                ServiceHost myServiceHost = new ServiceHost(server);
                myServiceHost.AddServiceEndpoint(typeof(IWcfServer), binding, uri);
                // Opening binds the port; if it is taken or the contract is invalid this throws
                // and the catch below returns null.
                myServiceHost.Open();
                return myServiceHost;
            }
            catch (Exception ex)
            {
                this.WriteLog(ex);

                // send exception to the application log console
                Dorsavan.AppLog.AppLogClient.QuickSendException(ex);

                // The caller gets no exception, only a null host.
                return null;
            }
        }
        #endregion

        #region class IDispose implementation
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~WcfServerStarter()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// The finalizer passes false, so only an explicit Dispose closes the host.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stop();

                if (_host != null)
                {
                    ((IDisposable)_host).Dispose();
                    _host = null;
                }
            }
        }
        #endregion

        #region log functions
        public void WriteLog(params object[] objParams)
        {
            // Logs under the runtime type name, so a subclass logs under its own name.
            LogUtils.WriteLog(GetType().Name, objParams);
        }
        #endregion
    }
}

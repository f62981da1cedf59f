using System;
using System.ServiceProcess;
using System.Security.Principal;
using System.ServiceModel;
using Dorsavan.Constants;
using Dorsavan.FileSystem;
using Dorsavan.Configuration.Provider;

namespace Dorsavan.ClientManagementService
{
    /// <summary>
    /// Based on support server information for active workstation (additionnal services, active applications)
    /// </summary>
    public class ClientManagementWindowsService : ServiceBase
    {
        #region Attributes
        /// <summary>
        /// Client management service driven by this windows service
        /// </summary>
        private ClientManagementService _clientManagementService = null;
        #endregion

        #region Constructor / Destructor
        /// <summary>
        /// contructor
        /// </summary>
        public ClientManagementWindowsService()
            : this(new FileSystemProvider(), new ConfigurationProvider())
        {
        }

        /// <summary>
        /// contructor for console case (testing window)
        /// </summary>
        /// <param name="workstationPasswordProvider"></param>
        public ClientManagementWindowsService(IWorkstationCommunicationSecurityProvider workstationPasswordProvider)
            : this(new FileSystemProvider(), new ConfigurationProvider(), workstationPasswordProvider)
        {
        }
        
        /// <summary>
        /// contructor
        /// </summary>
        /// <param name="fileSystemProvider"></param>
        /// <param name="configurationProvider"></param>
        public ClientManagementWindowsService(IFileSystemProvider fileSystemProvider, IConfigurationProvider configurationProvider)
        {
            // get database from configuration
            string connectionString = configurationProvider.Local.ClientManagementService.CommunicationSecurityDb.GetValue();

            // The location of the credentials store comes from configuration here. The console
            // constructors receive a ready-made provider instead.
            Init(fileSystemProvider, configurationProvider, new WorkstationCommunicationSecurityProvider(connectionString));
        }
        
        /// <summary>
        /// full constructor (console mode)
        /// </summary>
        public ClientManagementWindowsService(IFileSystemProvider fileSystemProvider, IConfigurationProvider configurationProvider, IWorkstationCommunicationSecurityProvider workstationPasswordProvider)
        {
            // Console mode passes in its own security provider, so the configuration is never
            // asked for the credentials store.
            Init(fileSystemProvider, configurationProvider, workstationPasswordProvider);
        }

        #region Init
        /// <summary>
        ///     (DO NOT WRITE LOG HERE because the log consumer is not loaded yet)
        /// </summary>
        /// <param name="fileSystemProvider"></param>
        /// <param name="configurationProvider"></param>
        public void Init(IFileSystemProvider fileSystemProvider, IConfigurationProvider configurationProvider, IWorkstationCommunicationSecurityProvider workstationPasswordProvider)
        {
            // set the service name
            ServiceName = "ClientManagementService";
            
            // init log utils
            LogUtils.ConfigurationPool = configurationProvider.ConfigurationPool;

            // create a ClientManagementService object
            _clientManagementService = new ClientManagementService(fileSystemProvider, configurationProvider, workstationPasswordProvider);
        }
        #endregion
        #endregion

        #region ServiceBase overrides
        /// <summary>
        /// on start service method overriden from ServiceBase
        /// </summary>
        /// <param name="args"></param>
        protected override void OnStart(string[] args)
        {
            // service start
            try
            {
                // A failure here is logged and reported but not rethrown. base.OnStart still runs,
                // so the service is reported as running even without the management logic.
                _clientManagementService.Start();
            }
            catch (Exception ex)
            {
                // Init has already given LogUtils its configuration pool, so logging works here,
                // unlike inside Init.
                WriteLog(ex);

                // send exception to the application log console
                Dorsavan.AppLog.AppLogClient.QuickSendException(ex);
            }

            base.OnStart(args);
        }

        /// <summary>
        /// on stop service method overriden from ServiceBase
        /// </summary>
        protected override void OnStop()
        {
            // service stop
            try
            {
                // A stop failure is swallowed in the same way, so base.OnStop always runs and the
                // service still stops.
                _clientManagementService.Stop();
            }
            catch (Exception ex)
            {
                WriteLog(ex);

                // send exception to the application log console
                Dorsavan.AppLog.AppLogClient.QuickSendException(ex);
            }

            base.OnStop();
        }

        /// <summary>
        /// on console start (launch witg windows service start
        /// </summary>
        /// <param name="args"></param>
        public void StartConsoleApplication(string[] args)
        {
            // Console mode goes through the same overrides, so error handling matches the real
            // service.
            this.OnStart(args);
        }

        /// <summary>
        /// on console stop (launch witg windows service stop
        /// </summary>
        public void StopConsoleApplication()
        {
            this.OnStop();
        }
        #endregion

        #region class IDispose implementation
        protected override void Dispose(bool disposing)
        {
            // Dispose may run during shutdown. Both log lines mark its start and end so an
            // incomplete shutdown shows up.
            WriteLog("Dispose() start");

            // service dispose
            if (_clientManagementService != null)
            {
                _clientManagementService.Dispose();
                // Clearing the field makes a second Dispose call skip the inner dispose.
                _clientManagementService = null;
            }

            // Runs whether or not the management service was ever created.
            base.Dispose(disposing);

            WriteLog("Dispose() end");
        }
        #endregion


        #region functions
        /// <summary>
        /// Write log through the log utils
        /// </summary>
        /// <param name="objParams"></param>
        public void WriteLog(params object[] objParams)
        {
            // Lines are tagged with the runtime type name, so a subclass logs under its own name.
            LogUtils.WriteLog(GetType().Name, objParams);
        }
        #endregion
    }
}

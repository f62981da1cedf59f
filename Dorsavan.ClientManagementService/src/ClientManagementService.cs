using System;
using Dorsavan.Configuration.Provider;
using Dorsavan.FileSystem;

namespace Dorsavan.ClientManagementService
{
    /// <summary>
    /// What the windows service drives: the WCF server for the workstations, the client settings
    /// file kept in step with the settings, and, when the workstations take their settings from
    /// the cloud (configuration.common.clientCommunicationType "cloud"), its upload.
    /// </summary>
    public class ClientManagementService : IDisposable
    {
        private IConfigurationProvider _configuration;
        private WcfServerStarter _wcfServerStarter;
        private SettingsUpdater _settingsUpdater;
        private CloudSender _cloudSender;

        public ClientManagementService(IFileSystemProvider fileSystemProvider, IConfigurationProvider configurationProvider, IWorkstationCommunicationSecurityProvider workstationPasswordProvider)
        {
            _configuration = configurationProvider;
            _wcfServerStarter = new WcfServerStarter(fileSystemProvider, configurationProvider, workstationPasswordProvider);
            _settingsUpdater = new SettingsUpdater(configurationProvider);
            _cloudSender = new CloudSender(fileSystemProvider, configurationProvider);
        }

        public void Start()
        {
            _wcfServerStarter.Start();
            _settingsUpdater.Start();
            if (_configuration.Configuration.Common.ClientCommunicationType.GetValue() == "cloud")
            {
                _cloudSender.Start();
            }
        }

        public void Stop()
        {
            _cloudSender.Stop();
            _settingsUpdater.Stop();
            _wcfServerStarter.Stop();
        }

        public void Dispose()
        {
            _cloudSender.Dispose();
            _settingsUpdater.Dispose();
            _wcfServerStarter.Dispose();
        }
    }
}

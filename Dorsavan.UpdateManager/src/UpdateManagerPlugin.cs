namespace Dorsavan.UpdateManager
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.ServiceModel;
    using System.Threading;

    using Dorsavan.AppLog;
    using Dorsavan.Configuration.Provider;
    using Dorsavan.ServicePluginManager;
    using Dorsavan.Scheduler;
    using Dorsavan.Scheduler.Triggers;
    using Dorsavan.Licence;

    public class UpdateManagerPlugin : LicenceDependentPlugin
    {
        private const int CHECKUPDATE_INTERVAL = 604800; // 7 days, in secs

        /// <summary>
        /// Reference to object providing configuration data.
        /// </summary>
        private IConfigurationProvider _configuration;

        public UpdateManagerPlugin()
            : this(new ConfigurationProvider())
        { }

        public UpdateManagerPlugin(IConfigurationProvider configuration)
        {
            _configuration = configuration;
        }

        public override void Run(object objParam)
        {
            WriteLog("DoWorkInternal() start");

            // Check whether there should have been previous update checks
            // if yes then run it immediately
            StartupCheckUpdate();
            
            // Setup cron task for repeating checking of updates
            using (IScheduler scheduler = SchedulerFactory.GetScheduler(null))
            {
				string cronPattern = _configuration.Configuration.UpdateManager.CheckUpdateCron.GetValue();
                ITrigger trigger = TriggerFactory.CreateCronTrigger("UpdateJobTrigger", cronPattern);
                UpdateJob updateCheckJob = new UpdateJob(this);
                scheduler.ScheduleJob(updateCheckJob, trigger);
                
                // Wait for the plugin stop signal.
                DieSignal.WaitOne();
                WriteLog("DoWorkInternal() die set");
            }

            WriteLog("DoWorkInternal() end");
        }

        /// <summary>
        /// Check whether it is right time for asking for new updates.
        /// Plan next query date and trigger an check immediately if needed.
        /// </summary>
        private void StartupCheckUpdate()
        {
            string lastCheckUpdate = _configuration.AppData.UpdateManager.LastCheckUpdate.GetValue();

            // if there is no indication of when was last check done
            // then use install date
            if (String.IsNullOrEmpty(lastCheckUpdate))
            {
                lastCheckUpdate = _configuration.Local.Setup.InstallTime.GetValue();
            }

            // if that does not work, count from now
            if (String.IsNullOrEmpty(lastCheckUpdate))
            {
                lastCheckUpdate = DateTime.Now.ToString(
                    "yyyy-MM-dd HH:mm:ss.fff",
                    CultureInfo.InvariantCulture
                    );

                _configuration.AppData.UpdateManager.LastCheckUpdate.SetValue(lastCheckUpdate);
            }

            // Calculate nextCheckDateTime
            DateTime nextCheckDateTime = DateTime.Parse(
                lastCheckUpdate,
                CultureInfo.InvariantCulture
                ).AddSeconds(CHECKUPDATE_INTERVAL);

            // when that time has arrived then check for update
            if (DateTime.Now > nextCheckDateTime)
            {
                try
                {
                    TriggerUpdateCheck();
                }
                catch (Exception ex)
                {
                    WriteLog(ex);
                    AppLogClient.QuickSendException(ex);

                    // suppress it, because it is not fatal
                }
            }
        }

        /// <summary>
        /// Public method to trigger immediate asynchronous update request.
        /// </summary>
        public void TriggerUpdateCheck()
        {
            DateTime newLastCheckUpdate = DateTime.Now;

            WriteLog("TriggerUpdateCheck() start");

            // Collect update request with installed product info
            string path = MsiUtils.GetPackagePath(product => product.GetInfo("ProductName").StartsWith("OptimUser ", StringComparison.OrdinalIgnoreCase));
            if (path == null)
            {
                throw new Exception("MSI package not found.");
            }

            var properties = MsiUtils.GetProperties(path, "ProductVersion", "ProductCode", "PackageCode", "UpgradeCode");
            string productVersion = properties["ProductVersion"], productCode = properties["ProductCode"], packageCode = properties["PackageCode"], upgradeCode = properties["UpgradeCode"];

            // Retrieve check update response from UpdateRepository WS
            UpdateRepositoryClient.CheckForUpdateResponse response = ProductUpdate.CheckUpdate(productVersion, productCode, packageCode, upgradeCode);
            
            WriteLog("TriggerUpdateCheck() response", response.ToString());
            WriteLog("TriggerUpdateCheck() response.Info", response.Info);
            WriteLog("TriggerUpdateCheck() response.Status", response.Status);
            WriteLog("TriggerUpdateCheck() response.UpgradeCode", response.UpgradeCode);
            WriteLog("TriggerUpdateCheck() response.ProductCode", response.ProductCode);
            WriteLog("TriggerUpdateCheck() response.ProductVersion", response.ProductVersion);
            WriteLog("TriggerUpdateCheck() response.PackageCode", response.PackageCode);
            WriteLog("TriggerUpdateCheck() response.PackageSize", response.PackageSize);

            // Store last check time
            _configuration.AppData.UpdateManager.LastCheckUpdate.SetValue(
                newLastCheckUpdate.ToString(
                  "yyyy-MM-dd HH:mm:ss.fff",
                  CultureInfo.InvariantCulture
                  )
                );

            // If we have update trigger it
            if (response.Status == UpdateRepositoryClient.UpdateStatus.OK && response.PackageCode != Guid.Empty)
            {
                Version localVersion = new Version(productVersion);
                Version remoteVersion = new Version(response.ProductVersion);

                if (remoteVersion > localVersion)
                {

                    Stream package = ProductUpdate.GetPackage(response.ProductCode, response.PackageCode, response.UpgradeCode);
                    InstallationData inst = new InstallationData(productVersion, response.ProductVersion, package);
                    Thread th = new Thread(InstallationThread);
                    th.Start(inst);
                }                
            } 

            WriteLog("TriggerUpdateCheck() end");

        }

        private struct InstallationData
        {
            public string FromVersion;
            public string ToVersion;
            public Stream Package;

            public InstallationData(string fromVersion, string toVersion, Stream package)
            {
                this.FromVersion = fromVersion;
                this.ToVersion = toVersion;
                this.Package = package;
            }
        }

        private void InstallationThread(object o)
        {
            WriteLog("InstallationThread() start");

            string tmp = null;
            string msi = null;
            bool delete = false;

            try
            {
                InstallationData inst = (InstallationData)o;

                tmp = Path.GetTempFileName();

                using (Stream s = inst.Package)
                    using (Stream f = new FileStream(tmp, FileMode.Create))
                        s.CopyTo(f);

                msi = Path.ChangeExtension(tmp, ".msi");

                File.Move(tmp, msi);
                tmp = null;
               

                delete = true;

                ProcessStartInfo si = new ProcessStartInfo();
                si.FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "msiexec.exe");
                si.Arguments = String.Format(@"/i ""{0}"" /quiet /norestart /l*vx ""{1}"" FROM_VERSION={2} TO_VERSION={3}", msi, Path.Combine(Path.GetTempPath(), "ou_upg.log"), inst.FromVersion, inst.ToVersion);
                si.CreateNoWindow = false;
                si.UseShellExecute = false;
                Process updater = Process.Start(si);
                updater.EnableRaisingEvents = true;
                updater.Exited += this.updateProcess_Exited;
                delete = false;
            }
            catch (Exception ex)
            {
                WriteLog(ex);
                AppLogClient.QuickSendException(ex);
            }
            finally
            {
                try
                {
                    if (tmp != null)
                        File.Delete(tmp);

                    if (delete)
                        File.Delete(msi);
                }
                catch (Exception ex)
                {
                    WriteLog(ex);
                    AppLogClient.QuickSendException(ex);
                }
            }

            WriteLog("InstallationThread() end");
        }

        void updateProcess_Exited(object sender, EventArgs e)
        {
            Process updater = (Process)sender;

            string msi = updater.StartInfo.Arguments.Substring(4);
            msi = msi.Substring(0, msi.IndexOf('"'));
            File.Delete(msi);

            string message = String.Format("updateProcess_Exited(): installation process exited, error code: {0}", updater.ExitCode);
            WriteLog(message);
            AppLogClient.QuickSendException(new Exception(message));
            

            updater.Dispose();
        }

        internal class UpdateJob : ISchedulerJob
        {
            private UpdateManagerPlugin _plugin;

            public UpdateJob(UpdateManagerPlugin plugin)
            {
                _plugin = plugin;
            }

            public string JobName
            { get { return "UpdateJob"; } }

            public void Execute(object context)
            {
                try
                {
                    _plugin.TriggerUpdateCheck();
                }
                catch (Exception e)
                {
                    _plugin.WriteLog(e);
                    AppLogClient.QuickSendException(e);
                }
            }
        }
    }
}

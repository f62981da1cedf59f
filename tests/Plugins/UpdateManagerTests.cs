using System;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.Threading;
using Dorsavan.Configuration;
using Dorsavan.Configuration.Provider;
using Dorsavan.ServicePluginManager;
using Dorsavan.Tests.Hosts;
using Dorsavan.UpdateManager;
using Dorsavan.UpdateManager.UpdateRepositoryClient;
using UpdateRepository;
using WindowsInstaller;
using Xunit;

namespace Dorsavan.Tests.Plugins
{
    /// <summary>
    /// UpdateManager's check past its licence check, in the CoreService it runs in.
    /// </summary>
    public class UpdateCheckPlugin : PluginCore
    {
        /// <summary>
        /// The check is triggered once, then the plug-in waits for the die signal so it stays
        /// loaded until the service stops it.
        /// </summary>
        public override void Run(object objParam)
        {
            new UpdateManagerPlugin().TriggerUpdateCheck();
            DieSignal.WaitOne();
        }
    }

    /// <summary>
    /// UpdateManager's check (past its licence check) against the update repository stand-in, with
    /// the installed product of the Windows Installer stand-in in the program's folder.
    /// </summary>
    public class UpdateManagerTests : IDisposable
    {
        public class Runner : MarshalByRefObject
        {
            public void CheckForUpdate()
            {
                // An in-memory configuration pool, so nothing is stored between runs.
                new UpdateManagerPlugin(new ConfigurationProvider(new ConfigurationPoolMemory())).TriggerUpdateCheck();
            }
        }

        /// <summary>
        /// The shared UpgradeCode ties a repository package to the installed product.
        /// </summary>
        internal const string UPGRADE_CODE = "{6C2D3A52-4D33-4C53-9E43-1F0A4A1B7C11}";
        /// <summary>
        /// Each test gets its own package folder, deleted with its contents in Dispose.
        /// </summary>
        private readonly string _packages = Path.Combine(Path.GetTempPath(), "Dorsavan.Tests.UpdateRepository." + Guid.NewGuid().ToString("N"));
        private readonly string _installed = Path.Combine(Installer.ProductsFolder, "Dorsavan.Tests.OptimUser.msi");
        private readonly ServiceHost _repository;
        private readonly PluginDomain _domain;

        public UpdateManagerTests()
        {
            Directory.CreateDirectory(_packages);
            WritePackage(_installed + ".installed", "1.0.0.0");
            int port = PluginDomain.FreePort();
            string address = "http://127.0.0.1:" + port + "/UpdateRepository";
            _repository = new ServiceHost(new UpdateRepositoryService(_packages));
            _repository.AddServiceEndpoint(typeof(IUpdateScenario001), UpdateRepository.Program.Binding(), address);
            _repository.Open();
            // StreamedResponse and the int.MaxValue message size let a whole package download as a
            // stream. The contract name must be the one the plug-in's client uses.
            _domain = new PluginDomain("<system.serviceModel><bindings><basicHttpBinding><binding name='package' transferMode='StreamedResponse' maxReceivedMessageSize='2147483647' /></basicHttpBinding></bindings><client>"
                + "<endpoint address='" + address + "' binding='basicHttpBinding' bindingConfiguration='package' contract='UpdateRepositoryClient.IUpdateScenario001' /></client></system.serviceModel>");
        }

        public void Dispose()
        {
            // The domain is unloaded first, so no plug-in call is still in flight when the
            // repository closes.
            _domain.Dispose();
            _repository.Close();
            Directory.Delete(_packages, true);
            File.Delete(_installed + ".installed");
            File.Delete(_installed + ".log");
        }

        /// <summary>
        /// Every package gets fresh ProductCode and PackageCode values; only the UpgradeCode is
        /// shared unless one is given.
        /// </summary>
        internal static void WritePackage(string path, string version, string upgradeCode = UPGRADE_CODE)
        {
            File.WriteAllLines(path, new[] { "ProductName=OptimUser " + version, "ProductVersion=" + version, "ProductCode={" + Guid.NewGuid() + "}",
                "PackageCode={" + Guid.NewGuid() + "}", "UpgradeCode=" + upgradeCode });
        }

        [Fact]
        public void NoNewerPackageInstallsNothing()
        {
            // The repository offers the same version that is installed, 1.0.0.0.
            WritePackage(Path.Combine(_packages, "OptimUser-1.0.msi"), "1.0.0.0");

            _domain.Create<Runner>().CheckForUpdate();

            // This gives any install a second to write its log before the check below.
            Thread.Sleep(1000);
            Assert.False(File.Exists(_installed + ".log"));
            // The installed record must still be at 1.0.0.0.
            Assert.Equal("1.0.0.0", Installer.ReadPackage(_installed + ".installed")["ProductVersion"]);
        }
    }

    /// <summary>
    /// CoreService started as the README says runs the check in its folder: it finds the installed
    /// product there, and msiexec, which upgrades it with the newer package of the repository
    /// (whose UpgradeCode is written in lower case) and the versions.
    /// </summary>
    [Collection("Hosts")]
    public class UpdateManagerInCoreServiceTests
    {
        private readonly HostsFixture _f;

        public UpdateManagerInCoreServiceTests(HostsFixture fixture)
        {
            _f = fixture;
        }

        [Fact]
        public void NewerPackageIsDownloadedAndInstalledWithItsVersions()
        {
            // Bin is used as a prefix, so it ends with a separator.
            string installed = _f.Bin + "Dorsavan.Tests.OptimUser.msi";
            string packages = Directory.CreateDirectory(_f.Bin + "UpdateRepository.packages").FullName;
            string package = Path.Combine(packages, "Dorsavan.Tests.OptimUser-1.2.msi");
            UpdateManagerTests.WritePackage(installed + ".installed", "1.0.0.0");
            // The lower-cased UpgradeCode must still match the installed product's.
            UpdateManagerTests.WritePackage(package, "1.2.0.0", UpdateManagerTests.UPGRADE_CODE.ToLowerInvariant());
            // This makes CoreService load UpdateCheckPlugin from the test assembly at version
            // 1.0.0.0.
            _f.SetSetting(@"local\coreService", "clients#", "Dorsavan.Tests;1.0.0.0;Dorsavan.Tests.Plugins.UpdateCheckPlugin");
            Process repository = _f.Start("mono", _f.Bin + "UpdateRepository.exe", true);
            Process service = null;
            try
            {
                // The repository's first output line is awaited, so the service's check never runs
                // before the repository listens.
                Assert.StartsWith("Update repository stand-in listening", repository.StandardOutput.ReadLine());
                service = _f.StartService("Dorsavan.CoreService.exe");

                // The log appears only after the upgrade has run.
                Assert.True(HostsFixture.WaitFor(() => File.Exists(installed + ".log")));
                // msiexec has written the record before its log line.
                var properties = WindowsInstaller.Installer.ReadPackage(installed + ".installed");
                Assert.Equal("1.2.0.0", properties["ProductVersion"]);
                // FROM_VERSION and TO_VERSION carry the old and new versions into the install.
                Assert.Equal("1.0.0.0", properties["FROM_VERSION"]);
                Assert.Equal("1.2.0.0", properties["TO_VERSION"]);
                Assert.Contains("Upgrade 1.2.0.0 result=0", File.ReadAllText(installed + ".log"));
            }
            finally
            {
                // Only a service that was started is stopped.
                if (service != null)
                    Assert.True(_f.StopService(service));
                // Cleanup runs in finally, so a failed assert leaves no package or record in the
                // shared Bin folder.
                repository.Kill();
                File.Delete(package);
                File.Delete(installed + ".installed");
                File.Delete(installed + ".log");
            }
        }
    }
}

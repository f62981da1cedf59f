using System;
using System.IO;
using System.ServiceModel;
using System.Threading;
using Dorsavan.Configuration;
using Dorsavan.Configuration.Provider;
using Dorsavan.UpdateManager;
using Dorsavan.UpdateManager.UpdateRepositoryClient;
using UpdateRepository;
using WindowsInstaller;
using Xunit;

namespace Dorsavan.Tests.Plugins
{
    /// <summary>
    /// UpdateManager's check (past its licence check) against the update repository stand-in, with
    /// the installed product and msiexec of the Windows Installer stand-in in the test's folder.
    /// </summary>
    public class UpdateManagerTests : IDisposable
    {
        public class Runner : MarshalByRefObject
        {
            public void CheckForUpdate()
            {
                new UpdateManagerPlugin(new ConfigurationProvider(new ConfigurationPoolMemory())).TriggerUpdateCheck();
            }
        }

        private const string UPGRADE_CODE = "{6C2D3A52-4D33-4C53-9E43-1F0A4A1B7C11}";
        private readonly string _packages = Path.Combine(Path.GetTempPath(), "Dorsavan.Tests.UpdateRepository." + Guid.NewGuid().ToString("N"));
        private readonly string _installed = Path.Combine(Installer.ProductsFolder, "Dorsavan.Tests.OptimUser.msi");
        private readonly string _directory = Environment.CurrentDirectory;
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
            _domain = new PluginDomain("<system.serviceModel><bindings><basicHttpBinding><binding name='package' transferMode='StreamedResponse' maxReceivedMessageSize='2147483647' /></basicHttpBinding></bindings><client>"
                + "<endpoint address='" + address + "' binding='basicHttpBinding' bindingConfiguration='package' contract='UpdateRepositoryClient.IUpdateScenario001' /></client></system.serviceModel>");
            // msiexec.exe is found in the current folder (here the system folder is empty).
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = _directory;
            _domain.Dispose();
            _repository.Close();
            Directory.Delete(_packages, true);
            File.Delete(_installed + ".installed");
            File.Delete(_installed + ".log");
        }

        private static void WritePackage(string path, string version)
        {
            File.WriteAllLines(path, new[] { "ProductName=OptimUser " + version, "ProductVersion=" + version, "ProductCode={" + Guid.NewGuid() + "}",
                "PackageCode={" + Guid.NewGuid() + "}", "UpgradeCode=" + UPGRADE_CODE });
        }

        [Fact]
        public void NewerPackageIsDownloadedAndInstalledWithItsVersions()
        {
            WritePackage(Path.Combine(_packages, "OptimUser-1.0.msi"), "1.0.0.0");
            WritePackage(Path.Combine(_packages, "OptimUser-1.2.msi"), "1.2.0.0");

            _domain.Create<Runner>().CheckForUpdate();

            DateTime end = DateTime.Now.AddSeconds(30);
            while (!File.Exists(_installed + ".log") && DateTime.Now < end)
            {
                Thread.Sleep(200);
            }
            // The plug-in reports msiexec's exit to the log server (none here) within a second.
            Thread.Sleep(1500);
            var installed = Installer.ReadPackage(_installed + ".installed");
            Assert.Equal("1.2.0.0", installed["ProductVersion"]);
            Assert.Equal("1.0.0.0", installed["FROM_VERSION"]);
            Assert.Equal("1.2.0.0", installed["TO_VERSION"]);
            Assert.Contains("Upgrade 1.2.0.0 result=0", File.ReadAllText(_installed + ".log"));
        }

        [Fact]
        public void NoNewerPackageInstallsNothing()
        {
            WritePackage(Path.Combine(_packages, "OptimUser-1.0.msi"), "1.0.0.0");

            _domain.Create<Runner>().CheckForUpdate();

            Thread.Sleep(1000);
            Assert.False(File.Exists(_installed + ".log"));
            Assert.Equal("1.0.0.0", Installer.ReadPackage(_installed + ".installed")["ProductVersion"]);
        }
    }
}

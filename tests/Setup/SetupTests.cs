using System;
using System.Diagnostics;
using System.IO;
using Deployment_Resources;
using Gui;
using Xunit;

namespace Dorsavan.Tests.Setup
{
    /// <summary>
    /// WinForms controls need an X display under Mono: without DISPLAY a private Xvfb is started
    /// for these tests (and Gui.exe runs started by them).
    /// </summary>
    public sealed class DisplayFixture : IDisposable
    {
        private readonly Process _xvfb;

        public DisplayFixture()
        {
            // An existing display is used as it is, and no Xvfb is started.
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
            {
                return;
            }
            // -displayfd 1 makes Xvfb write its display number to standard output once it is
            // ready, so reading that line waits for it. -nolisten tcp keeps it local.
            _xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp") { UseShellExecute = false, RedirectStandardOutput = true });
            // Set in this process's environment, so Gui.exe processes started later inherit it.
            Environment.SetEnvironmentVariable("DISPLAY", ":" + _xvfb.StandardOutput.ReadLine());
        }

        public void Dispose()
        {
            if (_xvfb != null)
            {
                // Only an Xvfb started here is stopped, and DISPLAY is cleared after it exits.
                _xvfb.Kill();
                _xvfb.WaitForExit();
                Environment.SetEnvironmentVariable("DISPLAY", null);
            }
        }
    }

    public class SetupTests : IClassFixture<DisplayFixture>, IDisposable
    {
        /// <summary>
        /// Each test gets its own root, deleted with its contents in Dispose.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "setup-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string _media;

        public SetupTests()
        {
            // The installer searches the parent of the base folder too, so the media sits one level down.
            _media = Path.Combine(_root, "media");
            Directory.CreateDirectory(_media);
            foreach (string name in new[] { "OptimUser_x86.msi", "OptimUser_x64.msi" })
            {
                // Both architectures' packages are written, since Installed picks one by the OS's
                // bitness.
                File.WriteAllLines(Path.Combine(_media, name), new[] { "ProductName=OptimUser", "ProductVersion=2.0.0.0", "RANK=master" });
            }
            // DataStore.Instance is shared by all tests, so its properties, base folder and master
            // flag are reset for each one.
            DataStore.Instance.Properties.Clear();
            DataStore.Instance.BaseDirectoryPath = _media;
            DataStore.Instance.IsMasterPackage = true;
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        private string Installed
        {
            get { return Path.Combine(_media, (Environment.Is64BitOperatingSystem ? "OptimUser_x64.msi" : "OptimUser_x86.msi") + ".installed"); }
        }

        private static void Run(InstallationScenario scenario, Action<ProgresStep> process)
        {
            DataStore.Instance.InstallationScenario = scenario;
            // Each scenario gets a new ProgresStep, disposed when it ends.
            using (ProgresStep progresStep = new ProgresStep())
            {
                process(progresStep);
            }
        }

        [Fact]
        public void TheDefaultLicenceNumberOfTheStoreIsRefusedWithTheFormatError()
        {
            Assert.Equal(Resources.InvalidFormatLicenceNumber, LicenceNumberStep.GetLicenceNumberError(DataStore.Instance.DefaultLicenceNumber));
        }

        [Fact]
        public void InstallUpgradeRepairAndUninstallRunThroughProgresStepToTheInstaller()
        {
            // INSTALLLOCATION must reach the installed record.
            DataStore.Instance.Properties["INSTALLLOCATION"] = "/opt/custom";
            Run(InstallationScenario.Installation, step => step.ProcessInstallScenario(ProgresStep.SilentMode));
            Assert.False(DataStore.Instance.IsInstallationError);
            Assert.Contains("INSTALLLOCATION=/opt/custom", File.ReadAllLines(Installed));
            Assert.Equal(Resources.ThanksInstallSuccessMaster, FinalStep.GetResultText(DataStore.Instance));

            File.WriteAllText(Installed, File.ReadAllText(Installed).Replace("ProductVersion=2.0.0.0", "ProductVersion=1.0.0.0"));
            Run(InstallationScenario.Upgrade, step => step.ProcessUpgradeScenario(ProgresStep.SilentMode));
            Assert.Contains("ProductVersion=2.0.0.0", File.ReadAllLines(Installed));
            Assert.Equal(Resources.ThanksUpgradeSuccess, FinalStep.GetResultText(DataStore.Instance));

            Run(InstallationScenario.Repair, step => step.ProcessRepairScenario(ProgresStep.SilentMode));
            Assert.Equal(Resources.ThanksRepairSuccess, FinalStep.GetResultText(DataStore.Instance));

            Run(InstallationScenario.Uninstallation, step => step.ProcessUninstallScenario(ProgresStep.SilentMode));
            // Uninstalling removes the installed record.
            Assert.False(File.Exists(Installed));
            Assert.Equal(Resources.ThanksUninstallSuccess, FinalStep.GetResultText(DataStore.Instance));
        }

        [Fact]
        public void UninstallingWhatIsNotInstalledEndsWithTheFailedResult()
        {
            // No installed record exists here, so the uninstall must fail.
            Run(InstallationScenario.Uninstallation, step => step.ProcessUninstallScenario(ProgresStep.SilentMode));
            Assert.True(DataStore.Instance.IsInstallationError);
            Assert.Equal(Resources.ThanksUninstallFailed, FinalStep.GetResultText(DataStore.Instance));
        }

        [Fact]
        public void ASilentRunDoesTheScenarioOfConfigIniWithoutAWindow()
        {
            // The silent run reads its scenario from config.ini in the media folder.
            File.WriteAllLines(Path.Combine(_media, "config.ini"), new[] { "[DRARONIA-SETUP]", "InstallationScenario=Uninstallation" });
            File.WriteAllLines(Installed, new[] { "ProductName=OptimUser", "ProductVersion=2.0.0.0" });

            Assert.Equal(0, RunSilently());
            Assert.False(File.Exists(Installed));
        }

        [Fact]
        public void ASilentRunWithoutTheInstallerPackageEndsWithoutACrash()
        {
            // With no packages left, the silent run must still exit with 0.
            foreach (string package in Directory.GetFiles(_media, "*.msi"))
            {
                File.Delete(package);
            }
            File.WriteAllLines(Path.Combine(_media, "config.ini"), new[] { "[DRARONIA-SETUP]", "InstallationScenario=Uninstallation" });

            Assert.Equal(0, RunSilently());
        }

        /// <summary>
        /// Runs Gui.exe silently in the media folder and returns its exit code.
        /// </summary>
        private int RunSilently()
        {
            // The path is quoted so that a folder with spaces stays one argument.
            ProcessStartInfo startInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Gui.exe") + "\" en-US SSSP.MODE=SILENT");
            startInfo.UseShellExecute = false;
            startInfo.WorkingDirectory = _media;
            using (Process gui = Process.Start(startInfo))
            {
                // A hung Gui.exe is killed before the assert fails, so no process outlives the
                // test.
                bool exited = gui.WaitForExit(60000);
                if (!exited)
                {
                    gui.Kill();
                }
                Assert.True(exited);
                return gui.ExitCode;
            }
        }
    }
}

using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Deployment_Resources;
using SharpSetup.Base;

namespace Gui
{
    /// <summary>
    /// Krok s průběhem instalace. It runs the scenario's installer action with all of
    /// DataStore.Properties and sets DataStore.IsInstallationError. With the mode "silent" it runs
    /// on the calling thread and shows nothing; in the wizard it runs in the background and moves
    /// on to the next step when done.
    /// </summary>
    public class ProgresStep : WizardStep
    {
        public const string SilentMode = "silent";
        public const string WizardMode = "wizard";

        private Label _captionLabel;
        private ProgressBar _progressBar;
        private Label _statusLabel;
        private string _mode;
        private string _errorText;
        private bool _isRunning;

        public ProgresStep()
        {
            _captionLabel = new Label();
            _captionLabel.Text = Resources.InstalationProgress;
            _captionLabel.SetBounds(0, 0, 520, 20);

            _progressBar = new ProgressBar();
            _progressBar.SetBounds(0, 30, 520, 22);

            _statusLabel = new Label();
            _statusLabel.SetBounds(0, 60, 520, 40);

            Controls.Add(_captionLabel);
            Controls.Add(_progressBar);
            Controls.Add(_statusLabel);
        }

        public override bool ForwardStepIn()
        {
            _isRunning = true;
            _progressBar.Style = ProgressBarStyle.Marquee;
            CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
            // The worker reports back through BeginInvoke, which needs the handle.
            if (!IsHandleCreated)
            {
                CreateHandle();
            }

            Thread worker = new Thread(() =>
            {
                Thread.CurrentThread.CurrentUICulture = uiCulture;
                switch (DataStore.InstallationScenario)
                {
                    case InstallationScenario.Installation:
                        ProcessInstallScenario(WizardMode);
                        break;
                    case InstallationScenario.Upgrade:
                        ProcessUpgradeScenario(WizardMode);
                        break;
                    case InstallationScenario.Repair:
                        ProcessRepairScenario(WizardMode);
                        break;
                    case InstallationScenario.Uninstallation:
                        ProcessUninstallScenario(WizardMode);
                        break;
                }
                BeginInvoke(new MethodInvoker(WorkCompleted));
            });
            worker.IsBackground = true;
            worker.Start();
            return true;
        }

        private void WorkCompleted()
        {
            _isRunning = false;
            _progressBar.Style = ProgressBarStyle.Blocks;
            _progressBar.Value = _progressBar.Maximum;
            _statusLabel.Text = Resources.Dialog_ProgressStep_Finish;
            if (_errorText != null)
            {
                MessageBox.Show(this, _errorText, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            NextStep();
        }

        public override bool ValidButtons(ButtonEnum button)
        {
            // Po spuštění se již nelze vrátit.
            return button != ButtonEnum.BackButton && !_isRunning;
        }

        public void ProcessInstallScenario(string mode)
        {
            _mode = mode;
            if (!InstallKB971513())
            {
                DataStore.IsInstallationError = true;
                return;
            }
            Helper.FillCorrectRegistrySetting();
            RunInstaller((msiConnection, commandLine) => msiConnection.Install(commandLine));
        }

        public void ProcessUpgradeScenario(string mode)
        {
            _mode = mode;
            Helper.FillCorrectRegistrySetting();
            RunInstaller((msiConnection, commandLine) => msiConnection.Install(commandLine));
        }

        public void ProcessRepairScenario(string mode)
        {
            _mode = mode;
            RunInstaller((msiConnection, commandLine) => msiConnection.Repair(commandLine));
        }

        public void ProcessUninstallScenario(string mode)
        {
            _mode = mode;
            RunInstaller((msiConnection, commandLine) => msiConnection.Uninstall(commandLine));
        }

        /// <summary>
        /// Nainstaluje KB971513 (Windows Automation API), chybí-li. False when its installation failed.
        /// </summary>
        private bool InstallKB971513()
        {
            string packagePath;
            if (!Helper.GetKB971513Package(out packagePath))
            {
                return true;
            }
            SetStatus(Resources.ProgressStep_KB971513Installation);
            try
            {
                ProcessStartInfo startInfo = packagePath.EndsWith(".msu", StringComparison.OrdinalIgnoreCase)
                    ? new ProcessStartInfo("wusa.exe", "\"" + packagePath + "\" /quiet /norestart")
                    : new ProcessStartInfo(packagePath, "/quiet /norestart");
                using (Process process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                }
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                ShowError(Resources.Dialog_ProgressStep_KB971513_Error);
                return false;
            }
        }

        /// <summary>
        /// Otevře instalační balíček a provede akci se všemi vlastnostmi z DataStore.
        /// </summary>
        private void RunInstaller(Func<MsiConnection, string, int> action)
        {
            try
            {
                SetStatus(Resources.Dialog_ProgressStep_PleaseWait);
                MsiConnection.Instance.Open(MainMsiFile.GetFilePath(), false);
                SetupHelper.ApplyMsiProperties();

                string commandLine = string.Join(" ", DataStore.Properties.Select(property => property.Key + "=\"" + property.Value + "\""));
                int result = action(MsiConnection.Instance, commandLine);
                DataStore.IsInstallationError = result != MsiConnection.ERROR_SUCCESS;
                Trace.WriteLine(string.Format("{0}: installer result {1}", DataStore.InstallationScenario, result));
            }
            catch (FileNotFoundException ex)
            {
                DataStore.IsInstallationError = true;
                ShowError(string.Format(Resources.Dialog_Progress_FileNotFound, ex.Message));
            }
            catch (Exception ex)
            {
                DataStore.IsInstallationError = true;
                ShowError(ex.Message);
            }
            finally
            {
                MsiConnection.Instance.CloseCurrent();
            }
        }

        private void SetStatus(string text)
        {
            if (_mode == WizardMode)
            {
                BeginInvoke(new MethodInvoker(() => _statusLabel.Text = text));
            }
        }

        /// <summary>
        /// The wizard shows the error when the work is done; a silent run only traces it.
        /// </summary>
        private void ShowError(string text)
        {
            Trace.WriteLine(text);
            if (_mode == WizardMode)
            {
                _errorText = text;
            }
        }
    }
}

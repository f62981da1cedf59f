/*
 * Starts the installer GUI and routes it to one of two paths. When the second argument asks only
 * for the uninstallation acknowledgement, it shows just that wizard dialog, with the version taken
 * from the third argument. Otherwise it may show a small progress window on a pool thread. It then
 * gathers settings from the ini file, the licence library and the MSI into DataStore, each with
 * its own fallback, and hands control to SharpSetup. In MainProcessing, SetupHelper is initialized
 * before the RANK property is read, shortcuts are decided after it, and both event handlers are
 * attached before StartInstallation.
 */
using System;
using System.IO;

namespace Gui
{
    internal static class SetupProgram
    {
        /// <summary>
        /// Copies of the values kept in DataStore, read by the event handlers after MainProcessing
        /// has filled them.
        /// </summary>
        private static string _version;
        private static InstallationScenario _installationScenario;
        private static string _baseDirectoryPath;
        private static string _bootstrapperExePath;
        private static string _language;

        public static MiniProgress MiniProgress
        {
            set;
            get;
        }

        [STAThread]
        static void Main(string[] args)
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

            bool showUninstallationAcknowledgementDialogOnly = ShowUninstallationAcknowledgementDialogOnly(args);
            _language = Helper.GetLanguage(args);


            // Zobrazime informacni dialog o nutnosti odinstalace.
            if (showUninstallationAcknowledgementDialogOnly)
            {
                InstallationScenario installationScenario = InstallationScenario.ShowUninstallationAcknowledgementDialogOnly;
                // The third argument is taken as the version shown in the dialog; this path reads
                // nothing from the ini file or the MSI.
                string version = args[2];
                DataStore.Instance.IsMasterPackage = true;
                DataStore.Instance.InstallationScenario = installationScenario;
                DataStore.Instance.Version = version;

                try
                {
                    System.Windows.Forms.Application.Run(new WizardDialog(installationScenario, version, _language, ""));
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.ToString());
                }
            }

            else
            {
                // Nastartujeme Mini Progress Bar ve vlastnim threadu, abychom ho zobrazili co nejdrive.

                bool isSilentInstall = IsSilentInstall(args);
                if (!isSilentInstall)
                {
                    // Shown on a pool thread so it can appear while MainProcessing is still
                    // reading files; the thread sets its culture so resource text such as
                    // GuiInitialization loads in the chosen language.
                    System.Threading.ThreadPool.QueueUserWorkItem(param =>
                        {
                            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(_language);
                            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(_language);
                            try
                            {
                                // Assigned to the public static property, so the window is
                                // reachable from other code while ShowDialog blocks this thread;
                                // it is disposed when the dialog closes.
                                using (MiniProgress = new MiniProgress(Deployment_Resources.Resources.GuiInitialization))
                                {
                                    MiniProgress.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                                    MiniProgress.ShowDialog();
                                }
                            }

                            catch (Exception ex)
                            {
                                System.Windows.Forms.MessageBox.Show(ex.ToString());
                            }
                        });
                }

                MainProcessing(args);
            }
        }

        private static bool IsSilentInstall(string[] args)
        {
            bool isSilentInstall = false;
            // The mode must be the second argument and match exactly, including letter case:
            // "SSSP.MODE=SILENT" is silent, "sssp.mode=silent" is not.
            if (args.Length > 1)
            {
                isSilentInstall = args[1] == "SSSP.MODE=SILENT";
            }
            return isSilentInstall;
        }

        private static bool ShowUninstallationAcknowledgementDialogOnly(string[] args)
        {
            bool showUninstallationAcknowledgementDialogOnly = false;
            if (args.Length > 1)
            {
                // Both sides are lowercased, so any letter case matches, unlike the silent-mode
                // check.
                showUninstallationAcknowledgementDialogOnly = (args[1].ToLower() == "showUninstallationAcknowledgementDialogOnly=TRUE".ToLower());
            }
            return showUninstallationAcknowledgementDialogOnly;
        }

        private static void MainProcessing(string[] args)
        {
            // Try catch je tu na 100%. Aby sme se i v pripade chyby vzdycky dostali na instalacni dialog a pomalu hledali priciny chyby.

            try
            {
                // If either call throws, the rest is skipped without notice: InstallId may already
                // be set while LicenceState keeps its default.
                DataStore.Instance.InstallId = Licence.LicenceUtils.GetInstallId();
                DataStore.Instance.LicenceState = Licence.LicenceUtils.GetLicenceInfo().LicenceState;
            }
            catch (Exception)
            {
            }

            try
            {
                // Each setting below is read in its own try block with its own fallback, so one
                // missing ini entry does not stop the others.
                _baseDirectoryPath = Helper.GetPropertyFromIniFile("BaseDirectoryPath");
            }
            catch (Exception exception)
            {
                _baseDirectoryPath = System.IO.Directory.GetCurrentDirectory();
            }

            try
            {
                string installationScenario = Helper.GetPropertyFromIniFile("InstallationScenario");
                // A missing entry or a name that is not an InstallationScenario member throws, and
                // the scenario falls back to Installation.
                _installationScenario = (InstallationScenario)Enum.Parse(typeof(InstallationScenario), installationScenario);
            }
            catch (Exception exception)
            {
                _installationScenario = InstallationScenario.Installation;
            }

            try
            {
                // Read again here, now with cs-CZ as the fallback when reading the language
                // throws.
                _language = Helper.GetLanguage(args);
            }
            catch (Exception exception)
            {
                _language = "cs-CZ";
            }

            try
            {
                _bootstrapperExePath = Helper.GetPropertyFromIniFile("BootstrapperExePath");
            }
            catch (Exception exception)
            {
                string exeFilename = "OptimUser.exe";
                // A bare drive such as "C:" becomes "C:\" first, because Path.Combine("C:",
                // "OptimUser.exe") would give the drive-relative "C:OptimUser.exe" instead of
                // "C:\OptimUser.exe".
                _bootstrapperExePath = System.IO.Path.Combine(_baseDirectoryPath.EndsWith(":") ? _baseDirectoryPath + "\\" : _baseDirectoryPath, exeFilename);
            }

            try
            {
                // Pridame zname verze do properties.
                DataStore.Instance.Properties["FROM_VERSION"] = Helper.GetPropertyFromIniFile("FromVersion");
                // Both entries share one try block: if FromVersion fails, TO_VERSION is not set;
                // if only ToVersion fails, FROM_VERSION stays set.
                DataStore.Instance.Properties["TO_VERSION"] = Helper.GetPropertyFromIniFile("ToVersion");
            }
            catch (Exception) { }

            // Set unconditionally, unlike the version entries above.
            DataStore.Instance.Properties["BOOTSTRAPPER_INITIALIZE"] = "1";
            DataStore.Instance.InstallationScenario = _installationScenario;

            DataStore.Instance.Language = _language;
            DataStore.Instance.BaseDirectoryPath = _baseDirectoryPath;
            DataStore.Instance.BootstrapperExePath = _bootstrapperExePath;

            // Zajistime, ze UserFocus application bude automaticky pouzivat stejnou kulturu jako bootstrapper.
            DataStore.Instance.Properties["DORSAVAN_DEFAULT_CULTURE_INFO"] = _language;

            try
            {
                _version = MainMsiFile.GetVersion();
            }
            catch (Exception exception)
            {
                // An unreadable MSI leaves an empty version rather than stopping the setup.
                _version = "";
            }

            DataStore.Instance.Version = _version;

            // Provedeme jednorazovy init SetupHelper pro ziskani Msi Connection.
            // Musime provest predtim nez vyhodnotime if (DataStore.Instance.IsMasterPackage).
            if (_language != null)
            {
                // The language replaces the first argument before Initialize sees the arguments; a
                // null or empty array is replaced by a one-element array so that slot exists.
                if (args == null || args.Length == 0)
                {
                    args = new string[1];
                }
                args[0] = _language;
            }

            SharpSetup.Base.SetupHelper.Initialize(args);

            // Only the exact value "master" marks the master package. This must follow Initialize
            // and come before ProcessShortcuts, which reads the flag. An unreadable MSI gives
            // false, as it gives an empty version above.
            try
            {
                DataStore.Instance.IsMasterPackage = (MainMsiFile.GetPropertyValue("RANK") == "master");
            }
            catch (Exception exception)
            {
                DataStore.Instance.IsMasterPackage = false;
            }

            ProcessShortcuts();

            // Attached before StartInstallation so both handlers are in place when it raises
            // either event.
            SharpSetup.Base.SetupHelper.Install += SetupHelper_Install;
            SharpSetup.Base.SetupHelper.SilentInstall += SetupHelper_SilentInstall;

            SharpSetup.Base.SetupHelper.StartInstallation();
        }

        private static void ProcessShortcuts()
        {
            // Ve scenari "Installation" si vkladame Shortcuty jen u master package.

            if (_installationScenario == InstallationScenario.Installation)
            {
                // Only reached in the Installation scenario; for every other scenario no SHORTCUTS
                // entry is written at all.
                if (DataStore.Instance.IsMasterPackage)
                {
                    DataStore.Instance.Properties["SHORTCUTS"] = "1";
                }
                else
                {
                    DataStore.Instance.Properties["SHORTCUTS"] = "0";
                }
            }
        }

        static void SetupHelper_SilentInstall(object sender, EventArgs e)
        {
            try
            {
                // Only these four scenarios are handled; any other InstallationScenario value
                // shows the error box below instead.
                if (_installationScenario == InstallationScenario.Installation || _installationScenario == InstallationScenario.Upgrade || _installationScenario == InstallationScenario.Uninstallation || _installationScenario == InstallationScenario.Repair)
                {
                    if (_installationScenario == InstallationScenario.Installation)
                    {

                        // The licence number is read from the MSI itself. Only when it is null or
                        // empty is LICENCE_NUMBER filled from DefaultLicenceNumber, passed through
                        // LicenceNumber and stored as its LicenceNumberString.
                        if (string.IsNullOrEmpty(MainMsiFile.GetLicenceNumber()))
                        {
                            Licence.LicenceNumber licenceNumber = new Licence.LicenceNumber(DataStore.Instance.DefaultLicenceNumber);
                            DataStore.Instance.Properties["LICENCE_NUMBER"] = licenceNumber.LicenceNumberString;
                        }

                        // Each scenario gets its own ProgresStep, which the using block disposes
                        // once its Process call returns or throws.
                        using (ProgresStep progresStep = new ProgresStep())
                        {
                            progresStep.ProcessInstallScenario(ProgresStep.SilentMode);
                        }
                    }
                    else if (_installationScenario == InstallationScenario.Upgrade)
                    {
                        using (ProgresStep progresStep = new ProgresStep())
                        {
                            progresStep.ProcessUpgradeScenario(ProgresStep.SilentMode);
                        }
                    }
                    else if (_installationScenario == InstallationScenario.Uninstallation)
                    {
                        using (ProgresStep progresStep = new ProgresStep())
                        {
                            progresStep.ProcessUninstallScenario(ProgresStep.SilentMode);
                        }
                    }
                    else if (_installationScenario == InstallationScenario.Repair)
                    {
                        using (ProgresStep progresStep = new ProgresStep())
                        {
                            progresStep.ProcessRepairScenario(ProgresStep.SilentMode);
                        }
                    }
                }
                else
                {
                    // Nepodporovany installation scenario.
                    System.Windows.Forms.MessageBox.Show($"Nepodporovaný scénář: {_installationScenario}.", Deployment_Resources.Resources.ProgramName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
            catch (Exception exception)
            {
                // Any exception from a scenario ends in this message box with the full exception
                // text.
                System.Windows.Forms.MessageBox.Show(exception.ToString());
            }
        }

        static void SetupHelper_Install(object sender, EventArgs e)
        {
            try
            {
                // Runs the wizard with the values MainProcessing stored; Application.Run returns
                // only when the wizard's form closes.
                System.Windows.Forms.Application.Run(new WizardDialog(_installationScenario, _version, _language, _baseDirectoryPath));
            }
            catch (Exception exception)
            {
                System.Windows.Forms.MessageBox.Show(exception.ToString());
            }
        }
    }
}

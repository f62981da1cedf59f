using System.Windows.Forms;
using Deployment_Resources;

namespace Gui
{
    /// <summary>
    /// Závěrečný krok s výsledkem scénáře.
    /// </summary>
    public class FinalStep : WizardStep
    {
        private Label _resultLabel;

        public FinalStep()
        {
            _resultLabel = new Label();
            _resultLabel.SetBounds(0, 0, 520, 80);
            Controls.Add(_resultLabel);
        }

        public override bool ForwardStepIn()
        {
            _resultLabel.Text = GetResultText(DataStore);
            return true;
        }

        public override bool ValidButtons(ButtonEnum button)
        {
            return button == ButtonEnum.NextButton;
        }

        /// <summary>
        /// Text výsledku podle scénáře, chyby instalace a typu balíčku.
        /// </summary>
        public static string GetResultText(DataStore dataStore)
        {
            bool isError = dataStore.IsInstallationError;
            switch (dataStore.InstallationScenario)
            {
                case InstallationScenario.Installation:
                    if (isError)
                    {
                        return Resources.ThanksInstallFailed;
                    }
                    return dataStore.IsMasterPackage ? Resources.ThanksInstallSuccessMaster : Resources.ThanksInstallSuccessSlave;
                case InstallationScenario.Upgrade:
                    return isError ? Resources.ThanksUpgradeFailed : Resources.ThanksUpgradeSuccess;
                case InstallationScenario.Repair:
                    return isError ? Resources.ThanksRepairFailed : Resources.ThanksRepairSuccess;
                case InstallationScenario.Uninstallation:
                    return isError ? Resources.ThanksUninstallFailed : Resources.ThanksUninstallSuccess;
                default:
                    return "";
            }
        }
    }
}

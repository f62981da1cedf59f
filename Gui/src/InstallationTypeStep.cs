using System.Windows.Forms;
using Deployment_Resources;

namespace Gui
{
    /// <summary>
    /// Krok pro volbu typu instalace (výchozí nebo vlastní).
    /// </summary>
    public class InstallationTypeStep : WizardStep
    {
        private Label _headerLabel;
        private RadioButton _defaultRadioButton;
        private RadioButton _customRadioButton;
        private Label _customDescriptionLabel;

        public InstallationTypeStep()
        {
            _headerLabel = new Label();
            _headerLabel.Text = Resources.ChooseInstalationType;
            _headerLabel.SetBounds(0, 0, 520, 20);

            _defaultRadioButton = new RadioButton();
            _defaultRadioButton.Text = Resources.InstalationDefault;
            _defaultRadioButton.SetBounds(0, 30, 520, 22);
            _defaultRadioButton.Checked = DataStore.InstalationType == EInstalationType.Default;

            _customRadioButton = new RadioButton();
            _customRadioButton.Text = Resources.InstaltionCustom;
            _customRadioButton.SetBounds(0, 58, 520, 22);
            _customRadioButton.Checked = DataStore.InstalationType == EInstalationType.Custom;

            _customDescriptionLabel = new Label();
            _customDescriptionLabel.Text = Resources.CustomeDestription;
            _customDescriptionLabel.SetBounds(18, 82, 500, 40);

            Controls.Add(_headerLabel);
            Controls.Add(_defaultRadioButton);
            Controls.Add(_customRadioButton);
            Controls.Add(_customDescriptionLabel);
        }

        public override bool ForwardStepOut()
        {
            DataStore.InstalationType = _customRadioButton.Checked ? EInstalationType.Custom : EInstalationType.Default;
            return true;
        }
    }
}

using System.Windows.Forms;
using Deployment_Resources;

namespace Gui
{
    /// <summary>
    /// Krok s licenční smlouvou. Next is enabled only when the agreement is accepted.
    /// </summary>
    public class LicenceStep : WizardStep
    {
        private Label _headerLabel;
        private Label _textLabel;
        private LinkLabel _textUrlLink;
        private RadioButton _acceptRadioButton;
        private RadioButton _declineRadioButton;

        public LicenceStep()
        {
            _headerLabel = new Label();
            _headerLabel.Text = Resources.InstallRule;
            _headerLabel.SetBounds(0, 0, 520, 20);

            _textLabel = new Label();
            _textLabel.Text = Resources.LicenceStep_Text;
            _textLabel.SetBounds(0, 28, 520, 100);

            // Odkaz na plné znění smlouvy, jen je-li adresa zadána.
            _textUrlLink = new LinkLabel();
            _textUrlLink.Text = Resources.LicenceStep_TextUrl;
            _textUrlLink.SetBounds(0, 132, 520, 20);
            _textUrlLink.Visible = !string.IsNullOrEmpty(Resources.LicenceStep_TextUrl);
            _textUrlLink.LinkClicked += (sender, e) => System.Diagnostics.Process.Start(Resources.LicenceStep_TextUrl);

            _acceptRadioButton = new RadioButton();
            _acceptRadioButton.Text = Resources.LicenceRadioButton1;
            _acceptRadioButton.SetBounds(0, 170, 520, 22);
            _acceptRadioButton.CheckedChanged += (sender, e) => InvokeChangeButtons();

            _declineRadioButton = new RadioButton();
            _declineRadioButton.Text = Resources.LicenceRadioButton2;
            _declineRadioButton.SetBounds(0, 196, 520, 22);
            _declineRadioButton.Checked = true;

            Controls.Add(_headerLabel);
            Controls.Add(_textLabel);
            Controls.Add(_textUrlLink);
            Controls.Add(_acceptRadioButton);
            Controls.Add(_declineRadioButton);
        }

        public override bool ValidButtons(ButtonEnum button)
        {
            if (button == ButtonEnum.NextButton)
            {
                return _acceptRadioButton.Checked;
            }
            return true;
        }
    }
}

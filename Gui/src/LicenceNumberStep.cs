using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Deployment_Resources;
using Licence;

namespace Gui
{
    /// <summary>
    /// Krok pro zadání licenčního čísla. The number is checked with Licence before the wizard
    /// goes on, and a valid one is handed to the installer as LICENCE_NUMBER.
    /// </summary>
    public class LicenceNumberStep : WizardStep
    {
        private Label _licenceInfoLabel;
        private AdvancedTextBox _licenceNumberTextBox;
        private Label _errorLabel;

        public LicenceNumberStep()
        {
            _licenceInfoLabel = new Label();
            _licenceInfoLabel.Text = Resources.LicenceInfoLabel;
            _licenceInfoLabel.SetBounds(0, 0, 520, 20);

            _licenceNumberTextBox = new AdvancedTextBox();
            _licenceNumberTextBox.SetBounds(0, 26, 240, 22);
            _licenceNumberTextBox.MaxLength = 20;
            _licenceNumberTextBox.CharacterCasing = CharacterCasing.Upper;

            _errorLabel = new Label();
            _errorLabel.ForeColor = Color.Red;
            _errorLabel.SetBounds(0, 56, 520, 40);

            Controls.Add(_licenceInfoLabel);
            Controls.Add(_licenceNumberTextBox);
            Controls.Add(_errorLabel);
        }

        public string LicenceNumber
        {
            get { return _licenceNumberTextBox.Text.Trim(); }
            set { _licenceNumberTextBox.Text = value; }
        }

        public string ErrorText
        {
            get { return _errorLabel.Text; }
        }

        public override bool ForwardStepOut()
        {
            string error = GetLicenceNumberError(LicenceNumber);
            _errorLabel.Text = error ?? "";
            if (error != null)
            {
                return false;
            }
            DataStore.Properties["LICENCE_NUMBER"] = LicenceNumber;
            return true;
        }

        /// <summary>
        /// Chyba licenčního čísla (formát nebo datum), nebo null pro platné číslo. The product is
        /// installed now, so the check counts the validity from today.
        /// </summary>
        public static string GetLicenceNumberError(string licenceNumber)
        {
            switch (LicenceUtils.CheckLicenceNumber(licenceNumber, DateTime.Now.ToString(CultureInfo.InvariantCulture)))
            {
                case LicenceNumberState.INVALID_FORMAT:
                    return Resources.InvalidFormatLicenceNumber;
                case LicenceNumberState.EXPIRED:
                    return Resources.InvalidDateLicenceNumber;
                default:
                    return null;
            }
        }
    }
}

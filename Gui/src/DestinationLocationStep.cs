using System;
using System.Diagnostics;
using System.Windows.Forms;
using Deployment_Resources;

namespace Gui
{
    /// <summary>
    /// Krok pro volbu cílového adresáře a zástupců (jen u vlastní instalace).
    /// </summary>
    public class DestinationLocationStep : WizardStep
    {
        private Label _headerLabel;
        private Label _line1Label;
        private Label _directoryLabel;
        private TextBox _directoryTextBox;
        private Button _browseButton;
        private CheckBox _shortcutCheckBox;

        public DestinationLocationStep()
        {
            _headerLabel = new Label();
            _headerLabel.Text = Resources.DestinationLocationStep_Header;
            _headerLabel.SetBounds(0, 0, 520, 20);

            _line1Label = new Label();
            _line1Label.Text = Resources.DestinationLocationStep_Line1;
            _line1Label.SetBounds(0, 24, 520, 36);

            _directoryLabel = new Label();
            _directoryLabel.Text = Resources.Directory;
            _directoryLabel.SetBounds(0, 66, 520, 20);

            _directoryTextBox = new TextBox();
            _directoryTextBox.SetBounds(0, 88, 420, 22);

            _browseButton = new Button();
            _browseButton.Text = Resources.BrowseButton;
            _browseButton.SetBounds(430, 87, 90, 24);
            _browseButton.Click += BrowseButton_Click;

            _shortcutCheckBox = new CheckBox();
            _shortcutCheckBox.Text = Resources.DestinationLocationStep_Shortcut;
            _shortcutCheckBox.SetBounds(0, 124, 520, 22);

            Controls.Add(_headerLabel);
            Controls.Add(_line1Label);
            Controls.Add(_directoryLabel);
            Controls.Add(_directoryTextBox);
            Controls.Add(_browseButton);
            Controls.Add(_shortcutCheckBox);
        }

        public override bool ForwardStepIn()
        {
            // Výchozí adresář je z instalačního balíčku.
            if (_directoryTextBox.Text.Length == 0)
            {
                try
                {
                    _directoryTextBox.Text = MainMsiFile.GetInstallLocation();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                }
                string shortcuts;
                _shortcutCheckBox.Checked = DataStore.Properties.TryGetValue("SHORTCUTS", out shortcuts) && shortcuts == "1";
            }
            return true;
        }

        public override bool ForwardStepOut()
        {
            DataStore.Properties["INSTALLLOCATION"] = _directoryTextBox.Text;
            DataStore.Properties["SHORTCUTS"] = _shortcutCheckBox.Checked ? "1" : "0";
            return true;
        }

        private void BrowseButton_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
            {
                folderBrowserDialog.Description = Resources.Dialog_FolderBrowse_Title;
                folderBrowserDialog.SelectedPath = _directoryTextBox.Text;
                if (folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
                {
                    _directoryTextBox.Text = folderBrowserDialog.SelectedPath;
                }
            }
        }
    }
}

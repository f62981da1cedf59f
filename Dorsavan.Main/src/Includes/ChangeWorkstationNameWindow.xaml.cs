using System.Windows;

namespace Talderia.Dorsavan.Main.Includes
{
    /// <summary>
    /// A new name of this computer.
    /// </summary>
    public partial class ChangeWorkstationNameWindow : Window
    {
        public string WorkstationName
        {
            get { return nameBox.Text; }
        }

        public ChangeWorkstationNameWindow(string currentName)
        {
            InitializeComponent();
            nameBox.Text = currentName;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // A blank or space-only name leaves the dialog open. WorkstationName is returned
            // untrimmed.
            if (WorkstationName.Trim().Length > 0)
            {
                DialogResult = true;
            }
        }
    }
}

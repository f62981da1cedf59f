using System.Linq;
using System.Windows;

namespace Talderia.Dorsavan.Main.Includes
{
    /// <summary>
    /// A new group code (project no. / internal code): letters and digits only, as its note says.
    /// </summary>
    public partial class ChangeCodeWindow : Window
    {
        public string Code
        {
            get { return code.Text; }
        }

        public ChangeCodeWindow(string currentCode)
        {
            InitializeComponent();
            code.Text = currentCode;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            if (Code.Length > 0 && Code.All(char.IsLetterOrDigit))
            {
                DialogResult = true;
            }
        }
    }
}

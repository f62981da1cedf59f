using System.Windows;
using System.Windows.Controls;


namespace Talderia.Dorsavan.Main.Controls
{
    /// <summary>
    /// Interaction logic for PinButton.xaml
    /// </summary>
    public partial class PinButton : UserControl
    {
        /// <summary>
        /// The code-behind only initializes the XAML and holds no logic.
        /// </summary>
        public PinButton()
        {
            InitializeComponent();
        }
    }
}

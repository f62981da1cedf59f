/*
 * Code-behind that only loads the plus/minus button's XAML; its state and behaviour come from the
 * markup and its bindings.
 */
using System.Windows;
using System.Windows.Controls;


namespace Talderia.Dorsavan.Main.Controls
{
    /// <summary>
    /// Interaction logic for PlusMinusButton.xaml
    /// </summary>
    public partial class PlusMinusButton : UserControl
    {
        public PlusMinusButton()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for the sales licence panel; the constructor only loads the XAML-defined layout
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace Talderia.Dorsavan.Main.Licence.Panels
{
    /// <summary>
    /// Interaction logic for LicenceSalesControl.xaml
    /// </summary>
    public partial class LicenceSalesControl : UserControl
    {
        public LicenceSalesControl()
        {
            this.InitializeComponent();
        }
    }
}

/*
 * Code-behind for the trial licence panel, whose constructor just loads its XAML layout via
 * InitializeComponent.
 */
namespace Talderia.Dorsavan.Main.Licence.Panels
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for LicenceTrialControl.xaml
    /// </summary>
    public partial class LicenceTrialControl : UserControl
    {
        public LicenceTrialControl()
        {
            InitializeComponent();
        }
    }
}

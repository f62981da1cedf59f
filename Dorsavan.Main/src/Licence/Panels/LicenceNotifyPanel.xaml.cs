using System.Windows.Controls;

namespace Talderia.Dorsavan.Main.Licence.Panels
{
    /// <summary>
    /// The licence notification panel: the panel of the current licence state.
    /// </summary>
    public partial class LicenceNotifyPanel : UserControl
    {
        public LicenceNotifyPanel()
        {
            InitializeComponent();
        }
    }
}

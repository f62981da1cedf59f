using System.Windows;

namespace Talderia.Dorsavan.Main.Debug
{
    /// <summary>
    /// Debug: the navigation history (DataContext: DebugNavigViewModel).
    /// </summary>
    public partial class DebugNavig : Window
    {
        public DebugNavig()
        {
            InitializeComponent();
        }
    }
}

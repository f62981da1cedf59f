using System.Windows;

namespace Talderia.Dorsavan.Main.Views
{
    /// <summary>
    /// Activation of a Sales licence: the contact sent to the licensing service with it.
    /// </summary>
    public partial class ActivateWindow : Window
    {
        public ActivateWindow()
        {
            InitializeComponent();
        }
    }
}

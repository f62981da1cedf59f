using System.Windows;

namespace Talderia.Dorsavan.Main.Views
{
    /// <summary>
    /// The licence reminder pop-up: the licence panel in a modal window, which each of the panel's
    /// buttons closes.
    /// </summary>
    public partial class LicenceNotifyWindow : Window
    {
        public LicenceNotifyWindow()
        {
            InitializeComponent();

            var panel = MainViewModel.Instance.LicencePanelViewModel;
            panel.RequestClosePopUp = () => Close();
            Closed += (sender, e) => panel.RequestClosePopUp = null;
            DataContext = panel;
        }
    }
}

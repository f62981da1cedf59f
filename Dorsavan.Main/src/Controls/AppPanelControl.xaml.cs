using System.Windows.Controls;

namespace Talderia.Dorsavan.Main.Controls
{
	/// <summary>
	/// The applications tab (AppsViewModel).
	/// </summary>
	public partial class AppPanelControl : UserControl
	{
		public AppPanelControl()
		{
			InitializeComponent();
		}
	}
}

/*
 * Code-behind for a WPF user control that only loads its XAML.
 */
using System.Windows.Controls;

namespace Talderia.Dorsavan.Main.Controls
{
	public partial class DomainPanelControl : UserControl
	{
		public DomainPanelControl()
		{
			InitializeComponent();
		}
	}
}

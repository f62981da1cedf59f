using System.Windows.Controls;
using Talderia.Dorsavan.Resources;

namespace Talderia.Dorsavan.Main.Controls
{
	/// <summary>
	/// Interaction logic for NavigateControl.xaml
	/// </summary>
	public partial class NavigateControl : UserControl
	{
		/// <summary>
		/// The code-behind only initializes the XAML and holds no logic.
		/// </summary>
		public NavigateControl()
		{
			InitializeComponent();
		}
	}
}

/*
 * Code-behind that only builds the toolbar control's visual tree from its XAML in the constructor.
 * No logic, state or event handling is added here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Talderia.Dorsavan.Navigation;
using Talderia.Dorsavan.Resources;
using System.Windows.Media.Animation;

namespace Talderia.Dorsavan.Main.Controls
{
	/// <summary>
	/// Interaction logic for ToolBarWithIntervals.xaml
	/// </summary>
	public partial class ToolBarWithIntervals : UserControl
	{
		public ToolBarWithIntervals()
		{
			InitializeComponent();
		}
	}
}

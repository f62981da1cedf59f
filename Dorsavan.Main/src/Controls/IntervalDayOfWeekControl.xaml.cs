/*
 * Code-behind for a UserControl whose constructor only builds it from its XAML markup through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Talderia.Dorsavan.Main.Controls
{
    /// <summary>
    ///     Interaction logic for IntervalDayOfWeekControl.xaml
    /// </summary>
    public partial class IntervalDayOfWeekControl : UserControl
    {
        public IntervalDayOfWeekControl()
        {
            InitializeComponent();
        }
    }
}

using System.Windows.Controls;

namespace Talderia.Dorsavan.LineChartLibrary
{
    /// <summary>
    /// The chart's hover tooltip; its DataContext is the chart's PopUpViewModel.
    /// </summary>
    public partial class GraphToolTipControl : UserControl
    {
        public GraphToolTipControl()
        {
            InitializeComponent();
        }
    }
}

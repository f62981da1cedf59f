using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Talderia.Dorsavan.LineChartLibrary.Graph
{
    /// <summary>
    /// Bar chart drawer: one slot per item, the bar centred in it with GetSeparatorWidth() of
    /// space, the same slots that the bar labels and the click mapping use.
    /// </summary>
    public class SloupcovyGraphViewModel : AbstractGraphViewModel
    {
        public SloupcovyGraphViewModel(GraphControlViewModel parent) : base(parent)
        {
        }

        /// <summary>
        /// Draws one layer of every bar, up to the cumulative total for rowTypeEx.
        /// </summary>
        public void DrawBars(DataPosition dataPosition, int maxValue, ERowTypeEx rowTypeEx)
        {
            double height = dataPosition.Height;
            for (int i = 0; i < _data.Count; i++)
            {
                Rectangle bar = CreateBar(i, dataPosition.Width, height, maxValue, _parent.GetAgregateData(rowTypeEx, _data[i]).TotalSeconds);
                bar.Fill = _parent.GetFillBrush(rowTypeEx);
                bar.Stroke = _parent.GetEdgeBrush(rowTypeEx);
                if (_parent.RequestAddToMyCanvas != null)
                {
                    _parent.RequestAddToMyCanvas(bar);
                }
            }
        }

        /// <summary>
        /// Outlines the bar under the mouse and fills the popup with its item.
        /// </summary>
        public void DrawSelectionGraphSloupce(double width, double height, int maxValue)
        {
            double slot = (width - MARGIN - MARGIN_GRAPH_X) / _data.Count;
            int i = (int)Math.Floor((_parent._mouse.Value.X - MARGIN - MARGIN_GRAPH_X) / slot);
            if (i < 0 || i >= _data.Count)
            {
                return;
            }
            Rectangle bar = CreateBar(i, width, height, maxValue, _parent.GetAgregateData(ERowTypeEx.Pause, _data[i]).TotalSeconds);
            bar.Stroke = new SolidColorBrush(GraphControlViewModel._axeColor);
            bar.StrokeThickness = 2;
            if (_parent.RequestAddToSelectionCanvas != null)
            {
                _parent.RequestAddToSelectionCanvas(bar);
            }
            _parent.PopUpViewModel.Set(_data[i], _parent._interval, _parent._to);
        }

        private Rectangle CreateBar(int i, double width, double height, int maxValue, double value)
        {
            if (maxValue == 0) { maxValue = 1; }
            double slot = (width - MARGIN - MARGIN_GRAPH_X) / _data.Count;
            double separator = Math.Min(_parent.GetSeparatorWidth(), slot / 2);
            double axesYmax = height - 2 * MARGIN - AXES_X_LABEL_HEIGHT;
            double barHeight = value * axesYmax / maxValue;
            Rectangle bar = new Rectangle();
            bar.IsHitTestVisible = false;
            bar.Width = slot - separator;
            bar.Height = barHeight;
            Canvas.SetLeft(bar, MARGIN + MARGIN_GRAPH_X + i * slot + separator / 2);
            Canvas.SetTop(bar, height - MARGIN - AXES_X_LABEL_HEIGHT - barHeight);
            return bar;
        }
    }
}

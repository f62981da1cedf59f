/*
 * Draws the Area form of the chart. AbstractGraphViewModel gives subclasses the parent's layout
 * constants and the data list the parent currently holds. SpojnicovyGraphViewModel builds the
 * stacked filled polygons with their outlines, the per-category point markers and the hover
 * highlight. It reads the parent's DataPosition, interval, range, selected time and mouse
 * position, and adds shapes through the parent's canvas callbacks. Highlighted markers go to the
 * selection canvas and all other shapes go to the main canvas.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Talderia.Dorsavan.Data;
using Microsoft.Win32;

namespace Talderia.Dorsavan.LineChartLibrary.Graph
{
    /// <summary>
    /// These properties read from the parent on every access, so a list replaced by Set or SetEmpty
    /// is seen at once.
    /// </summary>
    public class AbstractGraphViewModel
    {
        protected GraphControlViewModel _parent;
        protected int MARGIN { get { return GraphControlViewModel.MARGIN; } }
        protected int MARGIN_GRAPH_X { get { return GraphControlViewModel.MARGIN_GRAPH_X; } }
        protected int AXES_X_LABEL_HEIGHT { get { return GraphControlViewModel.AXES_X_LABEL_HEIGHT; } }
        protected List<SnapShot2> _data { get { return _parent._data; } }
        protected AbstractGraphViewModel(GraphControlViewModel parent) { _parent = parent; }
    }
    public class SpojnicovyGraphViewModel : AbstractGraphViewModel
    {
        /// <summary>
        /// The smaller radius is for the white dot drawn over a normal marker, which leaves a 1 px
        /// coloured ring around the selected point.
        /// </summary>
        public const int SELECTED_POINT_RADIUS = 3;
        public const int POINT_RADIUS = 4;

        public SpojnicovyGraphViewModel(GraphControlViewModel parent) : base(parent)
        {
        }
        #region Mouse
        /// <summary>
        /// Finds the nearest point by the same rounding as the click handler, draws it with a glow
        /// on the selection canvas, and fills the popup with that snapshot. DrawSelectionGraph
        /// calls this only when _mouse is set and data exists.
        /// </summary>
        public void DrawSelectionGraphPruhy(double width, double height, int maxValue)
        {
            int i = 0;
            if (_data.Count == 1)
            {
                i = 0;
                DrawPoint(i, maxValue, height, true, false);
            }
            else if (_data.Count > 1)
            {
                double graphWidth = width - 2 * MARGIN - MARGIN_GRAPH_X;
                double innerAxeXstep = graphWidth / (_data.Count - 1);
                i = (int)Math.Round((_parent._mouse.Value.X - MARGIN - MARGIN_GRAPH_X) / innerAxeXstep);
                if (i >= 0 && i < _data.Count)
                {
                    DrawPoint(i, maxValue, height, true, false);
                }
            }
            // An index outside the data draws no point and leaves the popup's content unchanged.
            if (i >= 0 && i < _data.Count)
            {
                _parent.PopUpViewModel.Set(_data[i], _parent._interval, _parent._to);
            }
        }
        #endregion
        /// <summary>
        /// Draws one cumulative layer. The polygon starts at the bottom-right and bottom-left
        /// corners of the plot, then follows the points from left to right, so closing it fills the
        /// area down to the baseline.
        /// </summary>
        public void DrawPolyLine(DataPosition dataPosition, int maxValue, ERowTypeEx rowTypeEx)
        {
            double width = dataPosition.Width;
            double height = dataPosition.Height;
            var area = new Polygon();
            area.IsHitTestVisible = false;
            area.Fill = _parent.GetFillBrush(rowTypeEx);
            area.Points.Add(new System.Windows.Point(width - MARGIN, height - MARGIN - AXES_X_LABEL_HEIGHT));
            area.Points.Add(new System.Windows.Point(MARGIN + MARGIN_GRAPH_X, height - MARGIN - AXES_X_LABEL_HEIGHT));
            var polyLine = new Polyline();
            polyLine.IsHitTestVisible = false;
            polyLine.Stroke = _parent.GetEdgeBrush(rowTypeEx);
            polyLine.StrokeThickness = 2;
            polyLine.StrokeDashCap = PenLineCap.Round;
            polyLine.StrokeLineJoin = PenLineJoin.Round;
            // Plot height from the top edge down to the baseline; dividing by maxValue gives
            // pixels per second.
            double axesYmax = height - 2 * MARGIN - AXES_X_LABEL_HEIGHT;
            // All-zero data rounds the axis maximum to 0. Using 1, as DrawPoint does, keeps the
            // step finite and puts the layer on the x axis.
            if (maxValue == 0) { maxValue = 1; }
            double axesYstep = axesYmax / maxValue;
            for (int i = 0; i < _data.Count; i++)
            {
                System.Windows.Point point = new System.Windows.Point();
                point.X = dataPosition.GetX(i);
                // A point sits axesYstep pixels per second above the baseline: a plot height of
                // 300, maxValue 3780 and an aggregate of 1890 s put it 150 px up.
                point.Y = height - MARGIN - AXES_X_LABEL_HEIGHT - _parent.GetAgregateData(rowTypeEx, _data[i]).TotalSeconds * axesYstep;
                polyLine.Points.Add(point);
                area.Points.Add(point);
            }
            // The fill is added before the outline, so the outline draws on top.
            if (_parent.RequestAddToMyCanvas != null)
            {
                _parent.RequestAddToMyCanvas(area);
                _parent.RequestAddToMyCanvas(polyLine);
            }
        }
        /// <summary>
        /// Draws every snapshot's markers only when there are fewer than 20 snapshots. In the Day
        /// view, the snapshot whose DateTime equals _from plus the selected time is marked
        /// regardless of count, first as a normal marker and then with a white dot on top.
        /// </summary>
        public void DrawPoints(DataPosition dataPosition)
        {
            double height = dataPosition.Height;
            if (_data.Count == 0) { return; }
            int maxValue = (int)Math.Round(dataPosition.MaxValue * GraphControlViewModel.MAX_Y_FACTOR);
            if (_data.Count < 20)
            {
                DrawPoint(dataPosition, maxValue);
            }
            if (_parent._interval == ESelectedInterval.Day && _parent._selectedTime != null)
            {
                for (int i = 0; i < _data.Count; i++)
                {
                    if (i >= 0 && i < _data.Count)
                    {
                        if (_data[i].DateTime == _parent._from.Add(_parent._selectedTime.Value))
                        {
                            DrawPoint(i, maxValue, height, false, false);
                            DrawPoint(i, maxValue, height, false, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws the normal, unhighlighted markers for every snapshot.
        /// </summary>
        private void DrawPoint(DataPosition dataPosition, int maxValue)
        {
            double height = dataPosition.Height;
            for (int i = 0; i < _data.Count; i++)
            {
                if (i >= 0 && i < _data.Count)
                {
                    DrawPoint(i, maxValue, height, false, false);
                }
            }
        }
        /// <summary>
        /// Builds the same running sums as GetAgregateData and draws four markers at one x, from
        /// the tallest value down.
        /// </summary>
        private void DrawPoint(int i, int maxValue, double height, bool isHighlighted, bool isSelected)
        {
            double workingSum, neutralSum, nonWorkingSum, pauseSum, pointX;
            workingSum = _data[i].Working.TotalSeconds;
            neutralSum = workingSum + _data[i].Neutral.TotalSeconds;
            nonWorkingSum = neutralSum + _data[i].NonWorking.TotalSeconds;
            pauseSum = nonWorkingSum + _data[i].Pause.TotalSeconds;
            pointX = _parent._dataPosition.GetX(i);
            DrawPoint(pointX, pauseSum, maxValue, Colors.Blue, height, isHighlighted, isSelected);
            DrawPoint(pointX, nonWorkingSum, maxValue, Colors.Red, height, isHighlighted, isSelected);
            DrawPoint(pointX, neutralSum, maxValue, Colors.Gray, height, isHighlighted, isSelected);
            DrawPoint(pointX, workingSum, maxValue, Colors.Green, height, isHighlighted, isSelected);
        }
        /// <summary>
        /// Turns a value in seconds into canvas coordinates and subtracts r so the ellipse is
        /// centred on the point. A maxValue of 0 becomes 1 to keep the step finite. Highlighted
        /// markers get a glow in their own colour and go to the selection canvas; selected markers
        /// are filled white.
        /// </summary>
        private void DrawPoint(double x, double y, int maxValue, System.Windows.Media.Color color, double height, bool isHighlighted, bool isSelected)
        {
            if (maxValue == 0) { maxValue = 1; }
            double axesYmax = height - 2 * MARGIN - AXES_X_LABEL_HEIGHT;
            double axesYstep = axesYmax / maxValue;
            double r = isSelected ? SELECTED_POINT_RADIUS : POINT_RADIUS;
            double pointX = x - r;
            double pointY = height - MARGIN - AXES_X_LABEL_HEIGHT - y * axesYstep - r;
            var point = new Ellipse();
            point.IsHitTestVisible = false;
            point.Fill = new SolidColorBrush() { Color = isSelected ? Colors.White : color };
            point.Width = 2 * r;
            point.Height = 2 * r;
            if (isHighlighted)
            {
                point.Effect = new System.Windows.Media.Effects.DropShadowEffect()
                {
                    Color = color,
                    BlurRadius = 5,
                    ShadowDepth = 0,
                    RenderingBias = System.Windows.Media.Effects.RenderingBias.Performance
                };
            }
            Canvas.SetLeft(point, pointX);
            Canvas.SetTop(point, pointY);
            if (isHighlighted)
            {
                if (_parent.RequestAddToSelectionCanvas != null)
                {
                    _parent.RequestAddToSelectionCanvas(point);
                }
            }
            else
            {
                if (_parent.RequestAddToMyCanvas != null)
                {
                    _parent.RequestAddToMyCanvas(point);
                }
            }
        }
    }
}

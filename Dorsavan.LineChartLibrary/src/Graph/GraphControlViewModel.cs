/*
 * Keeps a chart's data, date range, interval and graph type, and redraws the chart by building WPF
 * shapes and passing them to canvas callbacks that the view supplies. Set or SetEmpty stores the
 * data, shares it with the DataPosition layout object, and calls DrawGraph. DrawGraph clears the
 * main canvas, then draws the stacked layers, grid lines, points and axes. Layer drawing goes to
 * SpojnicovyGraphViewModel for Area and to SloupcovyGraphViewModel for Bar, and both read this
 * object's fields directly. The mouse position in _mouse drives a separate selection canvas, and a
 * left click maps the mouse X to a data index and asks the parent to narrow the range or toggle a
 * selected hour.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Talderia.Dorsavan.Data;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;
using Talderia.Dorsavan.Interfaces;
namespace Talderia.Dorsavan.LineChartLibrary.Graph
{
    public class GraphControlViewModel : ViewModelBase
    {
        /// <summary>
        /// Stroke colour shared by the two outer axis lines in DrawAxis.
        /// </summary>
        public static readonly Color _axeColor = Color.FromRgb(103, 100, 99);

        /// <summary>
        /// With MARGIN at 0, every MARGIN term in the layout maths drops out, so the plot spans
        /// from x = MARGIN_GRAPH_X to the full width.
        /// </summary>
        public const int MARGIN = 0;
        /// <summary>
        /// Left strip reserved for the y-axis labels; x positions and click mapping subtract it
        /// before dividing into steps.
        /// </summary>
        public const int MARGIN_GRAPH_X = 50;
        /// <summary>
        /// Bottom strip reserved for the x-axis labels; the plot's baseline sits at height -
        /// AXES_X_LABEL_HEIGHT.
        /// </summary>
        public const int AXES_X_LABEL_HEIGHT = 30;
        /// <summary>
        /// Headroom over the largest value: a MaxValue of 3600 gives an axis maximum of round(3780)
        /// = 3780, so the top of the tallest layer sits below the top edge.
        /// </summary>
        public const double MAX_Y_FACTOR = 1.05;
        internal IMainViewModel _parent;
        /// <summary>
        /// The helper graph view models read this field through their parent on every call, so
        /// reassigning it here changes what they draw.
        /// </summary>
        public List<SnapShot2> _data = new List<SnapShot2>();
        internal DateTime _from;
        internal DateTime _to;
        internal TimeSpan _fromTime;
        internal ESelectedInterval _interval;
        internal EGraphType _graphType;
        /// <summary>
        /// Mouse position in canvas coordinates; null turns off selection drawing and click
        /// handling. In this file only MouseLeaveAction assigns it, setting it to null.
        /// </summary>
        public Point? _mouse;
        /// <summary>
        /// Layout shared with the helpers: holds Width, Height and Data, and supplies MaxValue,
        /// YAxisStep, GetX and GetLegend.
        /// </summary>
        public DataPosition _dataPosition;
        /// <summary>
        /// Hour offset within the Day view, or null for none. Clicks toggle it, and DrawPoints
        /// marks the snapshot at _from plus this offset.
        /// </summary>
        internal TimeSpan? _selectedTime = null;
        #region PopUp
        private bool _isVisiblePopUp;
        public PopUpViewModel PopUpViewModel { get; private set; }
        #endregion
        #region canvas
        /// <summary>
        /// Each Request* callback is null-checked at every use, so drawing with none attached
        /// builds shapes and then drops them.
        /// </summary>
        public Action<string, GraphControlViewModel> SaveGraphToImage { get; set; }
        public Action<UIElement> RequestAddToSelectionCanvas { get; set; }
        public Action RequestClearMyCanvas { get; set; }
        public Action RequestClearSelectionCanvas { get; set; }
        public Action<UIElement> RequestAddToMyCanvas { get; set; }
        /// <summary>
        /// Raises the change notification only when the value actually changes.
        /// </summary>
        public bool IsVisiblePopUp
        {
            get
            {
                return _isVisiblePopUp;
            }
            set
            {
                if (_isVisiblePopUp == value)
                {
                    return;
                }
                _isVisiblePopUp = value;
                RaisePropertyChanged(() => IsVisiblePopUp);
            }
        }
        #endregion

        public RelayCommand<SizeChangedEventArgs> SizeChangedCommand { get; private set; }
        private Func<User> _requestUser;
        SpojnicovyGraphViewModel _spojnicovyGraphViewModel;
        SloupcovyGraphViewModel _sloupcovyGraphViewModel;
        /// <summary>
        /// parent must be non-null. requestUser is not checked and is only invoked on home-screen
        /// clicks. The helpers are built last because they keep a reference to this instance.
        /// </summary>
        public GraphControlViewModel(IMainViewModel parent, Func<User> requestUser)
        {
            if (parent == null) { throw new ArgumentNullException("parent"); }
            _parent = parent;
            _requestUser = requestUser;
            PopUpViewModel = new PopUpViewModel();
            _dataPosition = new DataPosition();
            SizeChangedCommand = new RelayCommand<SizeChangedEventArgs>(SizeChangedAction);
            MouseLeaveCommand = new RelayCommand(MouseLeaveAction);
            MouseLeftButtonDownCommand = new RelayCommand<MouseButtonEventArgs>(MouseLeftButtonDownAction);
            _spojnicovyGraphViewModel = new SpojnicovyGraphViewModel(this);
            _sloupcovyGraphViewModel = new SloupcovyGraphViewModel(this);
        }
        /// <summary>
        /// Only stores the size and does not redraw; SizeChangedAction calls DrawGraph afterwards.
        /// </summary>
        public void UpdateSize(double width, double height)
        {
            _dataPosition.Width = width;
            _dataPosition.Height = height;
        }
        /// <summary>
        /// Keeps the previous interval, range and graph type. DrawGraph then returns right after
        /// clearing the canvas, leaving it blank.
        /// </summary>
        public void SetEmpty()
        {
            _data = new List<SnapShot2>();
            _dataPosition.Data = _data;
            DrawGraph();
        }
        /// <summary>
        /// from equal to to is allowed; from after to throws. The list is stored by reference, so
        /// this object, DataPosition and the helpers all see the caller's list.
        /// </summary>
        public void Set(List<SnapShot2> data, DateTime from, DateTime to, TimeSpan fromTime, ESelectedInterval interval, EGraphType graphType, TimeSpan? selectedTime)
        {
            if (data == null)
            { throw new ArgumentNullException("data"); }
            if (from > to)
            { throw new ArgumentException("from > to"); }
            _data = data;
            _from = from;
            _to = to;
            _fromTime = fromTime;
            _interval = interval;
            _graphType = graphType;
            _selectedTime = selectedTime;
            _dataPosition.Data = data;
            DrawGraph();
        }
        #region Mouse
        /// <summary>
        /// Clears the selection canvas before the null check, so a stale highlight is removed even
        /// after the mouse has left. An unknown graph type throws only when data is present.
        /// </summary>
        public void DrawSelectionGraph()
        {
            if (RequestClearSelectionCanvas != null)
            {
                RequestClearSelectionCanvas();
            }
            if (_mouse == null) { return; }
            double width = _dataPosition.Width;
            double height = _dataPosition.Height;
            // Same axis maximum as DrawGraph uses, so the highlighted points line up with the
            // drawn ones.
            int maxValue = (int)Math.Round(_dataPosition.MaxValue * MAX_Y_FACTOR);
            if (_data.Count > 0)
            {
                switch (_graphType)
                {
                    case EGraphType.Area:
                        _spojnicovyGraphViewModel.DrawSelectionGraphPruhy(width, height, maxValue);
                        break;
                    case EGraphType.Bar:
                        _sloupcovyGraphViewModel.DrawSelectionGraphSloupce(width, height, maxValue);
                        break;
                    default:
                        throw new InvalidOperationException();
                }
            }
        }
        #endregion

        public RelayCommand MouseLeaveCommand { get; private set; }
        public RelayCommand<MouseButtonEventArgs> MouseLeftButtonDownCommand { get; private set; }
        /// <summary>
        /// Shapes added later sit above earlier ones on a Canvas with equal ZIndex, so the order
        /// matters: layers first, then grid lines, points and axes on top. With no data, nothing is
        /// drawn after the clear.
        /// </summary>
        public void DrawGraph()
        {
            if (RequestClearMyCanvas != null)
            { RequestClearMyCanvas(); }
            if (_data.Count == 0) { return; }
            DrawPolyLine(_dataPosition);
            DrawInnerAxis(_dataPosition);
            if (_graphType == EGraphType.Area)
            {
                _spojnicovyGraphViewModel.DrawPoints(_dataPosition);
            }
            DrawAxis(_dataPosition);
            // Only Area redraws the highlight here; for Bar the selection canvas is left as it
            // was.
            if (_graphType == EGraphType.Area && _mouse != null)
            {
                DrawSelectionGraph();
            }
        }
        #region Draw
        /// <summary>
        /// Draws a horizontal grid line and a label at each multiple of YAxisStep up to the axis
        /// maximum. When that maximum is 0, a positive step already exceeds it, so nothing is drawn
        /// and the division below is never reached.
        /// </summary>
        private void DrawInnerAxis(DataPosition dataPosition)
        {
            double width = dataPosition.Width;
            double height = dataPosition.Height;
            int maxValue = (int)Math.Round(dataPosition.MaxValue * MAX_Y_FACTOR);
            long yAxisStep = dataPosition.YAxisStep;
            for (long i = yAxisStep; i <= maxValue; i += yAxisStep)
            {
                // The arithmetic stays in double, so there is no integer truncation. Example:
                // height 330 gives a plot height of 300; with maxValue 3780, i = 1800 lands at y =
                // 300 - 300*1800/3780 ≈ 157.1.
                double scaleHeight = height - MARGIN - AXES_X_LABEL_HEIGHT - (height - MARGIN - AXES_X_LABEL_HEIGHT) * i / maxValue;
                Line line = new Line();
                line.IsHitTestVisible = false;
                line.Stroke = Brushes.Silver;
                line.StrokeThickness = 1;
                line.X1 = MARGIN_GRAPH_X;
                line.Y1 = scaleHeight;
                line.X2 = width - MARGIN;
                line.Y2 = scaleHeight;
                if (RequestAddToMyCanvas != null)
                { RequestAddToMyCanvas(line); }
                // Axis values are seconds and are formatted through Convert.
                TimeSpan time = TimeSpan.FromSeconds(i);
                String text = Convert(time);
                Text(MARGIN + 10, scaleHeight, text, Colors.Gray);
            }
        }

        /// <summary>
        /// Chooses the unit from the unrounded value, then rounds with Math.Round's default
        /// round-half-to-even. So 59.6 s gives "60 s", and 150 s gives 2.5 minutes, which becomes
        /// "2 m".
        /// </summary>
        public static string Convert(TimeSpan time)
        {
            string text;
            if (time.TotalSeconds < 60)
            { text = String.Format("{0} s", Math.Round(time.TotalSeconds)); }
            else if (time.TotalMinutes < 60)
            { text = String.Format("{0} m", Math.Round(time.TotalMinutes)); }
            else
            { text = String.Format("{0} h", Math.Round(time.TotalHours)); }
            return text;
        }
        /// <summary>
        /// Draws the x axis along the plot baseline, then the x labels for the graph type, then the
        /// y axis along the plot's left edge. Area labels sit under each point's GetX. Bar labels
        /// are centred in Count equal slots: width 450 with 4 bars gives 100-wide slots centred at
        /// 100, 200, 300 and 400.
        /// </summary>
        private void DrawAxis(DataPosition dataPosition)
        {
            double width = dataPosition.Width;
            double height = dataPosition.Height;
            Line outerAxeX = new Line();
            outerAxeX.IsHitTestVisible = false;
            outerAxeX.Stroke = new SolidColorBrush(_axeColor);
            outerAxeX.StrokeThickness = 2;
            outerAxeX.X1 = MARGIN + MARGIN_GRAPH_X;
            outerAxeX.Y1 = height - MARGIN - AXES_X_LABEL_HEIGHT;
            outerAxeX.X2 = width - MARGIN;
            outerAxeX.Y2 = height - MARGIN - AXES_X_LABEL_HEIGHT;
            if (RequestAddToMyCanvas != null)
            { RequestAddToMyCanvas(outerAxeX); }
            switch (_graphType)
            {
                case EGraphType.Area:
                    {
                        // Labels start 3 px below the baseline.
                        double innerAxeXheight = height - MARGIN - AXES_X_LABEL_HEIGHT + 3;
                        for (int i = 0; i < _data.Count; i++)
                        {
                            string text = dataPosition.GetLegend(i, _interval);
                            CenterText(dataPosition.GetX(i), innerAxeXheight, text, Colors.Gray);
                        }
                    }
                    break;
                case EGraphType.Bar:
                    {
                        double graphWidth = width - MARGIN - MARGIN_GRAPH_X;
                        double innerAxeXstep = graphWidth / _data.Count;
                        double innerAxeXheight = height - MARGIN - AXES_X_LABEL_HEIGHT + 3;
                        for (int i = 0; i < _data.Count; i++)
                        {
                            String text = dataPosition.GetLegend(i, _interval);
                            double x = MARGIN_GRAPH_X + i * innerAxeXstep;
                            CenterText(x + innerAxeXstep / 2, innerAxeXheight, text, Colors.Gray);
                        }
                    }
                    break;
                default:
                    throw new InvalidOperationException();
            }
            Line outerAxeY = new Line();
            outerAxeY.IsHitTestVisible = false;
            outerAxeY.Stroke = new SolidColorBrush(_axeColor);
            outerAxeY.StrokeThickness = 2;
            outerAxeY.X1 = MARGIN + MARGIN_GRAPH_X;
            outerAxeY.Y1 = MARGIN;
            outerAxeY.X2 = MARGIN + MARGIN_GRAPH_X;
            outerAxeY.Y2 = height - MARGIN - AXES_X_LABEL_HEIGHT;
            if (RequestAddToMyCanvas != null)
            { RequestAddToMyCanvas(outerAxeY); }
        }
        /// <summary>
        /// Places the text's top-left corner at (x, y); the y-axis labels use this so their top
        /// edge meets the grid line.
        /// </summary>
        private void Text(double x, double y, string text, Color color)
        {
            TextBlock textBlock = new TextBlock()
            {
                IsHitTestVisible = false,
                Text = text,
                Foreground = new SolidColorBrush(color)
            };
            Canvas.SetLeft(textBlock, x);
            Canvas.SetTop(textBlock, y);
            if (RequestAddToMyCanvas != null)
            { RequestAddToMyCanvas(textBlock); }
        }
        /// <summary>
        /// Measure fills DesiredSize so the label can be shifted left by half its width to centre
        /// it on x. The 100 x 100 constraint caps the measured width at 100.
        /// </summary>
        private void CenterText(double x, double y, string text, Color color)
        {
            TextBlock textBlock = new TextBlock()
            {
                IsHitTestVisible = false,
                Text = text,
                Foreground = new SolidColorBrush(color)
            };
            //http://stackoverflow.com/questions/1405479/how-do-you-auto-size-a-textblock
            textBlock.Measure(new Size(100, 100));
            double originalWidth = textBlock.DesiredSize.Width;
            Canvas.SetLeft(textBlock, x - originalWidth / 2);
            Canvas.SetTop(textBlock, y);
            if (RequestAddToMyCanvas != null)
            { RequestAddToMyCanvas(textBlock); }
        }
        /// <summary>
        /// Draws the cumulative layers from tallest (Pause, the sum of all four) down to Working.
        /// Each shorter layer is painted over the lower part of the one before, which gives the
        /// stacked look. Area needs at least two snapshots, so one snapshot shows only its points;
        /// Bar draws even a single snapshot. Any other graph type draws no layers here.
        /// </summary>
        private void DrawPolyLine(DataPosition dataPosition)
        {
            if (_data.Count == 0) { return; }
            int maxValue = (int)Math.Round(dataPosition.MaxValue * MAX_Y_FACTOR);
            switch (_graphType)
            {
                case EGraphType.Area:
                    if (_data.Count > 1)
                    {
                        _spojnicovyGraphViewModel.DrawPolyLine(dataPosition, maxValue, ERowTypeEx.Pause);
                        _spojnicovyGraphViewModel.DrawPolyLine(dataPosition, maxValue, ERowTypeEx.NonWorking);
                        _spojnicovyGraphViewModel.DrawPolyLine(dataPosition, maxValue, ERowTypeEx.Neutral);
                        _spojnicovyGraphViewModel.DrawPolyLine(dataPosition, maxValue, ERowTypeEx.Working);
                    }
                    break;
                case EGraphType.Bar:
                    _sloupcovyGraphViewModel.DrawBars(dataPosition, maxValue, ERowTypeEx.Pause);
                    _sloupcovyGraphViewModel.DrawBars(dataPosition, maxValue, ERowTypeEx.NonWorking);
                    _sloupcovyGraphViewModel.DrawBars(dataPosition, maxValue, ERowTypeEx.Neutral);
                    _sloupcovyGraphViewModel.DrawBars(dataPosition, maxValue, ERowTypeEx.Working);
                    break;
            }
        }
        /// <summary>
        /// Uses the same base colours as GetFillBrush, darkened by Dark, for the layer outlines.
        /// </summary>
        public Brush GetEdgeBrush(ERowTypeEx rowTypeEx)
        {
            Color color;
            switch (rowTypeEx)
            {
                case ERowTypeEx.Pause:
                    color = Dark(Color.FromRgb(0, 169, 226));
                    break;
                case ERowTypeEx.NonWorking:
                    color = Dark(Color.FromRgb(251, 83, 82));
                    break;
                case ERowTypeEx.Neutral:
                    color = Dark(Color.FromRgb(191, 191, 191));
                    break;
                case ERowTypeEx.Working:
                    color = Dark(Color.FromRgb(16, 186, 80));
                    break;
                default:
                    throw new InvalidOperationException();
            }
            return new SolidColorBrush(color);
        }
        /// <summary>
        /// Scales each channel by 0.9 and rounds, for example 226 becomes 203 (203.4) and 83
        /// becomes 75 (74.7).
        /// </summary>
        private Color Dark(Color c)
        {
            double step = 0.9;
            byte max = 255;
            byte r = Math.Min(max, (byte)Math.Round(c.R * step));
            byte g = Math.Min(max, (byte)Math.Round(c.G * step));
            byte b = Math.Min(max, (byte)Math.Round(c.B * step));
            return Color.FromRgb(r, g, b);
        }
        public Brush GetFillBrush(ERowTypeEx rowTypeEx)
        {
            Color color;
            switch (rowTypeEx)
            {
                case ERowTypeEx.Pause:
                    color = Color.FromRgb(0, 169, 226);
                    break;
                case ERowTypeEx.NonWorking:
                    color = Color.FromRgb(251, 83, 82);
                    break;
                case ERowTypeEx.Neutral:
                    color = Color.FromRgb(191, 191, 191);
                    break;
                case ERowTypeEx.Working:
                    color = Color.FromRgb(16, 186, 80);
                    break;
                default:
                    throw new InvalidOperationException();
            }
            return new SolidColorBrush(color);
        }
        /// <summary>
        /// Raw duration of one category, without stacking.
        /// </summary>
        public TimeSpan GetData(ERowTypeEx rowTypeEx, SnapShot2 d)
        {
            switch (rowTypeEx)
            {
                case ERowTypeEx.Pause:
                    return d.Pause;
                case ERowTypeEx.NonWorking:
                    return d.NonWorking;
                case ERowTypeEx.Neutral:
                    return d.Neutral;
                case ERowTypeEx.Working:
                    return d.Working;
                default:
                    throw new InvalidOperationException();
            }
        }
        /// <summary>
        /// Top of each stacked layer, accumulated in the order Working, Neutral, NonWorking, Pause.
        /// Working 10 min, Neutral 5, NonWorking 3 and Pause 2 give 10, 15, 18 and 20 minutes.
        /// </summary>
        public TimeSpan GetAgregateData(ERowTypeEx rowTypeEx, SnapShot2 d)
        {
            switch (rowTypeEx)
            {
                case ERowTypeEx.Pause:
                    return d.Working + d.Neutral + d.NonWorking + d.Pause;
                case ERowTypeEx.NonWorking:
                    return d.Working + d.Neutral + d.NonWorking;
                case ERowTypeEx.Neutral:
                    return d.Working + d.Neutral;
                case ERowTypeEx.Working:
                    return d.Working;
                default:
                    throw new InvalidOperationException();
            }
        }
        /// <summary>
        /// Gap width that shrinks as the count grows: 2 snapshots give 30, 5 give 5, 12 give 1.
        /// </summary>
        internal double GetSeparatorWidth()
        {
            if (_data.Count < 3)
            {
                return 30;
            }
            else if (_data.Count < 10)
            {
                return 5;
            }
            else
            {
                return 1;
            }
        }
        #endregion

        /// <summary>
        /// Stores the new size before redrawing, so the layout follows the control's size.
        /// </summary>
        private void SizeChangedAction(SizeChangedEventArgs e)
        {
            UpdateSize(e.NewSize.Width, e.NewSize.Height);
            DrawGraph();
        }

        /// <summary>
        /// Clears _mouse first, so DrawSelectionGraph only empties the selection canvas and
        /// returns.
        /// </summary>
        private void MouseLeaveAction()
        {
            _mouse = null;
            IsVisiblePopUp = false;
            DrawSelectionGraph();
        }
        /// <summary>
        /// Ignored without a mouse position. manual is true when the parent is not on its home
        /// screen, and it is passed on with each drill-down.
        /// </summary>
        private void MouseLeftButtonDownAction(MouseButtonEventArgs e)
        {
            if (_mouse == null) { return; }
            bool manual = !_parent.IsHomeScreen;
            if (_data.Count > 0)
            {
                double width = _dataPosition.Width;
                int i = 0;
                if (_data.Count > 1)
                {
                    double graphWidth = width - MARGIN - MARGIN_GRAPH_X;
                    switch (_graphType)
                    {
                        case EGraphType.Area:
                            {
                                // Area points are Count - 1 steps apart, and rounding picks the
                                // nearest one. Width 450 with 5 points gives steps of 100, so X
                                // 180 gives (180-50)/100 = 1.3, which picks index 1.
                                double innerAxeXstep = graphWidth / (_data.Count - 1);
                                i = (int)Math.Round((_mouse.Value.X - MARGIN - MARGIN_GRAPH_X) / innerAxeXstep);
                            }
                            break;
                        case EGraphType.Bar:
                            {
                                double innerAxeXstep = graphWidth / (_data.Count);
                                // Bar slots are Count wide. Subtracting half a slot makes rounding
                                // pick the slot under the mouse: 4 bars over 400 px and X 180 give
                                // (180-50-50)/100 = 0.8, which picks slot 1 (150 to 250).
                                i = (int)Math.Round((_mouse.Value.X - MARGIN - MARGIN_GRAPH_X - innerAxeXstep / 2) / innerAxeXstep);
                            }
                            break;
                        default:
                            throw new InvalidOperationException();
                    }
                }
                // With one snapshot, any click selects it.
                if (_data.Count == 1)
                {
                    i = 0;
                }
                // An index outside the data, for example a click in the left margin, skips the
                // drill-down, but the home-screen switch and Handled below still run.
                if (i >= 0 && i < _data.Count)
                {
                    switch (_interval)
                    {
                        case ESelectedInterval.Year:
                            {
                                // In the Year view the index picks the i-th week returned for the
                                // current range, and the range narrows to that week in the Month
                                // view.
                                List<Week> weeks = WeekUtils.GetWeeks(_from, _to);
                                DateTime from = weeks[i].From;
                                DateTime to = weeks[i].To;
                                _parent.SetFromToAndRefreshUI(from, to, ESelectedInterval.Month, null, manual);
                            }
                            break;
                        case ESelectedInterval.Month:
                            {
                                // In the Month view the index counts days from _from, and the
                                // range narrows to that single day in the Day view.
                                DateTime d = _from.AddDays(i).Date;
                                _parent.SetFromToAndRefreshUI(d, d, ESelectedInterval.Day, null, manual);
                            }
                            break;
                        case ESelectedInterval.Day:
                            {
                                DateTime from = _from;
                                DateTime to = _to;
                                // In the Day view the range stays the same and the index counts
                                // hours from _fromTime: 06:00 with i = 3 gives 09:00. Clicking the
                                // same hour a second time clears the selection.
                                TimeSpan fromTime = _fromTime.Add(new TimeSpan(i, 0, 0));
                                if (_selectedTime == null || fromTime != _selectedTime)
                                {
                                    _selectedTime = fromTime;
                                }
                                else
                                {
                                    _selectedTime = null;
                                }
                                _parent.SetFromToAndRefreshUI(from, to, ESelectedInterval.Day, _selectedTime, manual);
                            }
                            break;
                        default:
                            throw new InvalidOperationException();
                    }

                    // Redraws the highlight after the parent has refreshed.
                    DrawSelectionGraph();
                }
            }
            // On the home screen, every click switches the parent to the user returned by
            // requestUser, or to all users when that returns null.
            if (_parent.IsHomeScreen)
            {
                User user = _requestUser();
                if (user != null)
                {
                    _parent.SwitchToUser(user.Id);
                }
                else
                {
                    _parent.SwitchToAllUsers();
                }
            }
            // Marks the routed event handled so it stops bubbling to parent elements.
            e.Handled = true;
        }
    }
}

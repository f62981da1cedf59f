/*
 * A WPF user control that draws a GraphControlViewModel's chart onto two canvases, myCanvas for
 * the graph and selectionCanvas for the pointer selection. On load it takes the view model from
 * DataContext, hands it delegates that clear or add children on those canvases, sizes it and
 * draws. Pointer movement over the data area stores the position in the view model, places a popup
 * beside it and redraws the selection. Saving an image builds a separate off-screen control and
 * view model at a fixed size and draws into that instead.
 */
using GalaSoft.MvvmLight.CommandWpf;
using Talderia.Dorsavan.LineChartLibrary.Graph;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Talderia.Dorsavan.LineChartLibrary
{
    /// <summary>
    /// Interaction logic for GraphControl.xaml
    /// </summary>
    public partial class GraphControl : UserControl
    {
        /// <summary>
        /// Stays null until Loaded or SizeChanged finds a GraphControlViewModel as DataContext;
        /// MouseMove does nothing while it is null.
        /// </summary>
        public GraphControlViewModel _vm;
        public GraphControl()
        {
            InitializeComponent();
        }

        private void graphGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (_vm == null) return;

            Point point = e.GetPosition(this);
            double pos_x = point.X;
            double pos_y = point.Y;
            double canvasDataWidth = this.ActualWidth - GraphControlViewModel.MARGIN_GRAPH_X;
            // Horizontal spacing between adjacent points, e.g. a 900-wide data area with 10 points
            // gives 100.
            double delta_w = canvasDataWidth / (_vm._data.Count - 1);
            // The hot zone reaches half a spacing past the first and last point and leaves out the
            // bottom 10 pixels.
            if (pos_x > GraphControlViewModel.MARGIN_GRAPH_X - delta_w / 2
                && pos_x < this.ActualWidth + delta_w / 2
                && pos_y > 0 && pos_y < this.ActualHeight - 10)
            {
                _vm._mouse = point;
                double left;
                // Pointer in the left half of the data area puts the popup 30 px to its right,
                // otherwise 30 px to its left, keeping it inside the control.
                if (point.X < GraphControlViewModel.MARGIN_GRAPH_X + canvasDataWidth / 2)
                {
                    left = _vm._mouse.Value.X + 30;
                }
                else
                {
                    left = _vm._mouse.Value.X - popUp.ActualWidth - 30;
                }
                double top;
                // ActualHeight is 0 before the popup's first layout, so a fixed top is used.
                // Otherwise it is centered on the pointer and clamped: height 260, popup 100,
                // pointer y 240 gives min(130, 190) = 130.
                if (popUp.ActualHeight > 0)
                {
                    top = Math.Max(0, Math.Min(this.ActualHeight - 30 - popUp.ActualHeight, _vm._mouse.Value.Y - popUp.ActualHeight / 2));
                }
                else
                {
                    top = 10;
                }

                Canvas.SetLeft(popUp, left);
                Canvas.SetTop(popUp, top);
                _vm.IsVisiblePopUp = true;
            }
            else
            {
                _vm._mouse = null;
                _vm.IsVisiblePopUp = false;
            }
            // Runs in both branches, so the selection is also redrawn after the pointer leaves.
            _vm.DrawSelectionGraph();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _vm = this.DataContext as GraphControlViewModel;
            if (_vm != null)
            {
                _vm.SaveGraphToImage = (fileName, vm) => SaveGraphToImage(fileName, vm);
                _vm.RequestClearSelectionCanvas = () => selectionCanvas.Children.Clear();
                _vm.RequestClearMyCanvas = () => myCanvas.Children.Clear();
                _vm.RequestAddToMyCanvas = (item) => myCanvas.Children.Add(item);
                _vm.RequestAddToSelectionCanvas = (item) => selectionCanvas.Children.Add(item);

                // Read in Loaded because actual sizes exist only after layout.
                double width = myCanvas.ActualWidth;
                double height = myCanvas.ActualHeight;
                _vm.UpdateSize(width, height);
                _vm.DrawGraph();
            }
        }

        private void SaveGraphToImage(string fileName, GraphControlViewModel viewModel)
        {
            // Measure and Arrange give this unshown control a real 1338x260 layout so its canvas
            // can be rendered.
            GraphControl gc = new GraphControl();
            gc.Width = 1338;
            gc.Height = 260;
            Size size = new Size(1338, 260);
            gc.Measure(size);
            gc.Arrange(new Rect(size));

            GraphControlViewModel imageViewModel = new GraphControlViewModel(viewModel._parent, null);
            imageViewModel._data = viewModel._data;
            imageViewModel._dataPosition = new DataPosition() { Data = viewModel._dataPosition.Data, Width = 1288, Height = 260 };
            imageViewModel._from = viewModel._from;
            imageViewModel._interval = viewModel._interval;
            imageViewModel._to = viewModel._to;
            imageViewModel._graphType = viewModel._graphType;
            imageViewModel._fromTime = viewModel._fromTime;
            // Only the myCanvas delegates are attached to the copy.
            imageViewModel.RequestClearMyCanvas += () => gc.myCanvas.Children.Clear();
            imageViewModel.RequestAddToMyCanvas += (item) => gc.myCanvas.Children.Add(item);
            imageViewModel.DrawGraph();

            SaveCanvasUtils.SaveCanvas(1338, 260, gc.myCanvas, 96, fileName);
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // DataContext is read again, so a view model set after Loaded is still picked up here.
            _vm = this.DataContext as GraphControlViewModel;
            if (_vm != null)
            {
                _vm.DrawSelectionGraph();
            }
        }
    }
}

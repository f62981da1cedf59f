using Talderia.Dorsavan.Interfaces;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Talderia.Dorsavan.MyListLibrary
{
    /// <summary>
    /// Interaction logic for GridHeaderColumn.xaml
    /// </summary>
    public partial class GridHeaderColumn : UserControl
    {
        #region Dependency Property

        public static readonly DependencyProperty DescOrderProperty =
            DependencyProperty.Register("DescOrder", typeof(bool), typeof(GridHeaderColumn), new PropertyMetadata(false));

        public bool DescOrder
        {
            get { return (bool)GetValue(DescOrderProperty); }
            set { SetValue(DescOrderProperty, value); }
        }

        public static readonly DependencyProperty ShowFilterProperty =
            DependencyProperty.Register("ShowFilter", typeof(bool), typeof(GridHeaderColumn), new PropertyMetadata(false));

        public bool ShowFilter
        {
            get { return (bool)GetValue(ShowFilterProperty); }
            set { SetValue(ShowFilterProperty, value); }
        }


        #endregion


        public GridHeaderColumn()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Copies the dependency property values into the view model once, at load. Later changes
        /// to DescOrder or ShowFilter do not reach it. Nothing is copied unless the DataContext is
        /// a GridHeaderColumnViewModel.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as GridHeaderColumnViewModel;
            if (vm != null)
            {
                vm.DescOrder = this.DescOrder;
                vm.ShowFilter = this.ShowFilter;
            }
        }

        /// <summary>
        /// Each time the header expands, the filter popup opens directly below it.
        /// </summary>
        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            var expander = sender as System.Windows.Controls.Expander;
            var pop = expander.FindName("filterPopup") as Popup;
            pop.PlacementTarget = expander;
            pop.Placement = PlacementMode.Bottom;
            pop.IsOpen = true;
        }

        /// <summary>
        /// 在Popup的Open事件中对PopViewModel实例化
        /// </summary>
        private void filterPopup_Opened(object sender, EventArgs e)
        {
            // A new PopViewModel is built on every opening. Checkboxes left unsubmitted last time
            // are discarded and reloaded from FirstColumnFilter.
            var vm = this.DataContext as GridHeaderColumnViewModel;
            var popupModel = vm.ParentVM.FirstColumnFilter ;
            var popVM = new PopViewModel(popupModel, vm);
            // The close handler belongs to this opening's view model only, so handlers do not pile
            // up across openings.
            popVM.RequestCloseFilterPopup += () =>
                {
                    filterExpander.IsExpanded = false;
                    var pop = filterExpander.FindName("filterPopup") as Popup;
                    pop.IsOpen = false;
                };
            this.filterPopup.DataContext = popVM;
        }

        /// <summary>
        /// Popup用户离开Popup菜单后触发close，把表头的Expander模拟为没有展开状态
        /// </summary>
        private void Pop_Closed(object sender, EventArgs e)
        {
            var pop = sender as Popup;
            // If mouse capture is still inside the header expander, the expander is left as it is.
            // Otherwise it is collapsed so it matches the closed popup.
            if (!pop.PlacementTarget.IsMouseCaptureWithin)
            {
                (pop.PlacementTarget as System.Windows.Controls.Expander).IsExpanded = false;
            }
        }
    }
}

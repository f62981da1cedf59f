using GalaSoft.MvvmLight;
using Talderia.Dorsavan.Interfaces;

namespace Talderia.Dorsavan.MyListLibrary
{
    /// <summary>
    /// The list whose header this is: it holds the type filter and reloads its rows.
    /// </summary>
    public interface IMyListViewModel
    {
        PopModel FirstColumnFilter { get; }
        void ReloadData();
    }

    /// <summary>
    /// View model of one list column header: sort direction, whether it offers the type filter,
    /// and the list it belongs to.
    /// </summary>
    public class GridHeaderColumnViewModel : ViewModelBase
    {
        public IMyListViewModel ParentVM { get; private set; }

        private bool _descOrder;
        public bool DescOrder
        {
            get { return _descOrder; }
            set
            {
                if (_descOrder == value) { return; }
                _descOrder = value;
                RaisePropertyChanged(() => DescOrder);
            }
        }

        private bool _showFilter;
        public bool ShowFilter
        {
            get { return _showFilter; }
            set
            {
                if (_showFilter == value) { return; }
                _showFilter = value;
                RaisePropertyChanged(() => ShowFilter);
            }
        }

        public GridHeaderColumnViewModel(IMyListViewModel parentVM)
        {
            ParentVM = parentVM;
        }
    }
}

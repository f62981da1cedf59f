using System;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Talderia.Dorsavan.Data;
using Talderia.Dorsavan.DataLayer;

namespace Talderia.Dorsavan.Main.ViewModels
{
    /// <summary>
    /// One web category with its working type, as a choice of three.
    /// </summary>
    public class DefaultCategoryRow : ViewModelBase
    {
        private ERowType _type;

        public long Id { get; private set; }
        public string Name { get; private set; }
        /// <summary>
        /// This is kept so OK can store only the rows whose type changed.
        /// </summary>
        public ERowType OriginalType { get; private set; }

        public ERowType Type
        {
            get { return _type; }
            set
            {
                // All three flags are raised on every set, so the three choices in the view stay
                // consistent.
                _type = value;
                RaisePropertyChanged(() => IsWorking);
                RaisePropertyChanged(() => IsNeutral);
                RaisePropertyChanged(() => IsNonWorking);
            }
        }

        public bool IsWorking
        {
            get { return Type == ERowType.Working; }
            // A false value is ignored, so unticking a choice does nothing. The type changes only
            // when another choice is ticked, which keeps exactly one of the three true.
            set { if (value) Type = ERowType.Working; }
        }

        public bool IsNeutral
        {
            get { return Type == ERowType.Neutral; }
            set { if (value) Type = ERowType.Neutral; }
        }

        public bool IsNonWorking
        {
            get { return Type == ERowType.NonWorking; }
            set { if (value) Type = ERowType.NonWorking; }
        }

        public DefaultCategoryRow(WebCategory category)
        {
            Id = category.Id;
            Name = category.Name;
            OriginalType = category.Type;
            // The field is set directly, so building a row raises no notifications.
            _type = category.Type;
        }
    }

    /// <summary>
    /// View model of the category settings (DefaultCategoriesSettingWindow): the working type of
    /// each web category of WaDb, which new domains of the category get. OK stores the changed
    /// ones (IDataProvider.UpdateWebCategory).
    /// </summary>
    public class DefaultCategoriesSettingViewModel : ViewModelBase
    {
        private readonly IDataProvider _dataProvider;

        public ObservableCollection<DefaultCategoryRow> Categories { get; private set; }

        public event EventHandler RequestClose;

        public RelayCommand OkCommand { get; private set; }
        public RelayCommand CancelCommand { get; private set; }

        public DefaultCategoriesSettingViewModel()
            : this(MainWindow.DataProvider)
        {
        }

        public DefaultCategoriesSettingViewModel(IDataProvider dataProvider)
        {
            _dataProvider = dataProvider;
            // The categories are read once, when the dialog opens.
            Categories = new ObservableCollection<DefaultCategoryRow>(dataProvider.LoadWebCategories().Select(c => new DefaultCategoryRow(c)));

            OkCommand = new RelayCommand(OkAction);
            // Cancel only closes, so any types changed in the rows are dropped.
            CancelCommand = new RelayCommand(Close);
        }

        private void OkAction()
        {
            // Unchanged rows are not written. A row changed and then changed back is not written
            // either.
            foreach (DefaultCategoryRow category in Categories.Where(c => c.Type != c.OriginalType))
            {
                // If an update throws, the earlier updates stay stored and Close is not reached.
                _dataProvider.UpdateWebCategory(category.Id, category.Type);
            }
            Close();
        }

        private void Close()
        {
            // With no handler attached, closing does nothing.
            if (RequestClose != null)
            {
                RequestClose(this, EventArgs.Empty);
            }
        }
    }
}

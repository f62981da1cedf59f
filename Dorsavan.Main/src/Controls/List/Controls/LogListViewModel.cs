/*
 * Abstract base for list tabs. It holds the search text, three row titles, the page size and a set
 * of commands. The commands forward to abstract or virtual members: clearing the search,
 * unselecting rows, switching tabs and marking selected rows as working, neutral or non-working.
 * Each marking command writes the new type through SelectedItemSet and then reloads via
 * UpdateList. ApplyFilter and GetArgumentForDbProvider build query parameters that subclasses pass
 * to the data provider.
 */
using System;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Talderia.Dorsavan.Configuration;
using Talderia.Dorsavan.Data;
using Talderia.Dorsavan.Interfaces;
using PopModel = Talderia.Dorsavan.Interfaces.PopModel;
using ETypeFilter = Talderia.Dorsavan.DataLayer.ETypeFilter;

namespace Talderia.Dorsavan.Main.Controls.List.Controls
{
    public abstract class LogListViewModel : ViewModelBase
    {
        public MainViewModel ParentViewModel { get; set; }
        public abstract bool IsSelectedTab { get; set; }

        private string _searchText = "";

        public string FirstRowTitle
        {
            get { return _firstRowTitle; }
            set
            {
                // Equal values return early, so bindings get no change notification for them.
                if (_firstRowTitle == value)
                {
                    return;
                }

                _firstRowTitle = value;
                RaisePropertyChanged(() => FirstRowTitle);
            }
        }

        public string SecondRowTitle
        {
            get { return _secondRowTitle; }
            set
            {
                if (_secondRowTitle == value)
                {
                    return;
                }

                _secondRowTitle = value;
                RaisePropertyChanged(() => SecondRowTitle);
            }
        }

        public string ThirdRowTitle
        {
            get { return _thirdRowTitle; }
            set
            {
                if (_thirdRowTitle == value)
                {
                    return;
                }

                _thirdRowTitle = value;
                RaisePropertyChanged(() => ThirdRowTitle);
            }
        }

        /// <summary>
        /// Page size that subclasses use for the first load.
        /// </summary>
        public int RowCount
        {
            get { return _rowCount; }
            set
            {
                if (_rowCount == value)
                {
                    return;
                }

                _rowCount = value;
                RaisePropertyChanged(() => RowCount);
            }
        }

        public string SearchText
        {
            get { return _searchText; }
            // Setting this does not reload anything; reloads come from SearchTextChangedCommand,
            // which calls UpdateListWithoutGraphs.
            set
            {
                if (_searchText == value)
                {
                    return;
                }

                _searchText = value;
                RaisePropertyChanged(() => SearchText);
            }
        }

        #region Properties

        private string _firstRowTitle;
        private string _secondRowTitle;
        private string _thirdRowTitle;
        private int _rowCount;

        #endregion

        #region Commands

        public RelayCommand ChangeSelectTabCommand { get; private set; }
        public RelayCommand SearchTextChangedCommand { get; private set; }
        public RelayCommand<KeyEventArgs> ClearCommand { get; private set; }
        public RelayCommand UnselectAllCommand { get; private set; }
        public RelayCommand SetSelectedAsWorkingCommand { get; private set; }
        public RelayCommand SetSelectedAsNeutralCommand { get; private set; }
        public RelayCommand SetSelectedAsNonWorkingCommand { get; private set; }

        #endregion

        protected LogListViewModel()
        {
            // Written straight to the field, so no change notification is raised during
            // construction.
            _rowCount = App.DorsavanConfiguration.LoadRowCount();

            SearchTextChangedCommand = new RelayCommand(UpdateListWithoutGraphs);
            ClearCommand = new RelayCommand<KeyEventArgs>(ClearAction);
            UnselectAllCommand = new RelayCommand(UnselectAllAction);
            SetSelectedAsWorkingCommand = new RelayCommand(SetSelectedAsWorkingAction);
            SetSelectedAsNeutralCommand = new RelayCommand(SetSelectedAsNeutralAction);
            SetSelectedAsNonWorkingCommand = new RelayCommand(SetSelectedAsNonWorkingAction);
            ChangeSelectTabCommand = new RelayCommand(ChangeSelectTabAction);
        }

        /// <summary>
        /// Maps each enabled Show flag to its ETypeFilter bit. ShowWorking and ShowNonWorking give
        /// Allow | Deny, and with no flags set the result is None.
        /// </summary>
        protected ETypeFilter ApplyFilter(PopModel popModel)
        {
            ETypeFilter typeFilter = ETypeFilter.None;

            if (popModel.ShowWorking)
            {
                typeFilter |= ETypeFilter.Allow;
            }

            if (popModel.ShowNeutral)
            {
                typeFilter |= ETypeFilter.Neutral;
            }

            if (popModel.ShowNonWorking)
            {
                typeFilter |= ETypeFilter.Deny;
            }

            return typeFilter;
        }

        /// <summary>
        /// Does nothing by default; subclasses override it to store the new type for their selected
        /// rows.
        /// </summary>
        public virtual void SelectedItemSet(ERowType newRowType)
        {
		}

        public abstract void UpdateList();

        public abstract void UpdateListWithoutGraphs();

        public abstract void UnselectSelectedRows();

        /// <summary>
        /// With the Day interval (one chart point per hour) and a SelectedTime, the query is
        /// narrowed to one hour of one day. Example: From at midnight of day D plus SelectedTime 2.14:30 gives From = To = day
        /// D+2, with 14:00 to 15:00.
        /// </summary>
        protected DbProviderCallArgument GetArgumentForDbProvider(ToolBarWithIntervalsModel model)
        {
            if (model.SelectedInterval == ESelectedInterval.Day)
            {
                if (model.SelectedTime != null)
                {
                    // The offset is added first and then truncated by Date, so a SelectedTime of
                    // one day or more moves to a later date.
                    var from = model.From.Add((TimeSpan) model.SelectedTime).Date;
                    var to = from;
                    // Minutes are dropped, so the window always starts on the hour and lasts
                    // exactly one hour.
                    var fromTime = new TimeSpan(model.SelectedTime.Value.Hours, 0, 0);
                    var toTime = fromTime.Add(new TimeSpan(1, 0, 0));

                    return new DbProviderCallArgument
                    {
                        From = from,
                        To = to,
                        FromTime = fromTime,
                        ToTime = toTime
                    };
                }
            }

            // Any other interval, or Day without a SelectedTime, passes the model's range through
            // unchanged.
            return new DbProviderCallArgument
            {
                From = model.From,
                To = model.To,
                FromTime = model.FromTime,
                ToTime = model.ToTime
            };
        }

        #region ACTIONS

        protected void ChangeSelectTabAction()
        {
            // The tab state is flipped before redrawing the line graph, so the graph reflects the
            // new tab.
            IsSelectedTab = !IsSelectedTab;
            ParentViewModel.UpdateLineGraph();
        }

        private void ClearAction(KeyEventArgs e)
        {
            // Only Escape clears the search; other keys are ignored.
            if (e.Key == Key.Escape)
            {
                SearchText = "";
            }
        }

        private void UnselectAllAction()
        {
            UnselectSelectedRows();
        }

        private void SetSelectedAsWorkingAction()
        {
            // The list is reloaded after the types are written, so the type filter applies to the
            // changed rows.
            SelectedItemSet(ERowType.Working);
            UpdateList();
        }

        private void SetSelectedAsNeutralAction()
        {
            SelectedItemSet(ERowType.Neutral);
            UpdateList();
        }

        private void SetSelectedAsNonWorkingAction()
        {
            SelectedItemSet(ERowType.NonWorking);
            UpdateList();
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Talderia.Dorsavan.Data;
using Talderia.Dorsavan.DataLayer;
using Talderia.Dorsavan.Interfaces;
using Talderia.Dorsavan.MyListLibrary;

namespace Talderia.Dorsavan.Main
{
    /// <summary>
    /// A data row of a list tab. Setting IsSelected tells the list, which brings its SelectedRows
    /// in line.
    /// </summary>
    public abstract class AppDomainPauseVM : ViewModelBase, IListItem
    {
        /// <summary>
        /// The parent is told on every IsSelected set, so the list's SelectedRows always follow a
        /// single click.
        /// </summary>
        protected readonly ListMainViewModel _parent;
        private bool _isSelected;

        public long Id { get; protected set; }

        public bool IsDataRow
        {
            // A data row is never the last row; that role belongs to MoreVM.
            get { return true; }
        }

        public bool IsLastRow
        {
            get { return false; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                ChangeWithoutUpdateSelected(value);
                _parent.UpdateSelection();
            }
        }

        protected AppDomainPauseVM(ListMainViewModel parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Sets the flag and notifies the view but does not call the parent. A caller changing many
        /// rows can call UpdateSelection once afterwards.
        /// </summary>
        public void ChangeWithoutUpdateSelected(bool value)
        {
            _isSelected = value;
            RaisePropertyChanged(() => IsSelected);
        }

        /// <summary>
        /// The row's top 5 users in the interval (row tooltip).
        /// </summary>
        public List<ITopUserItem> TopUsers
        {
            // Asked of the owner on each read; nothing is cached here.
            get { return _parent.Owner.LoadToolTip(Id); }
        }
    }

    public class AppRowVM : AppDomainPauseVM
    {
        public ERowType RowType { get; private set; }
        public string Name { get; private set; }
        public string Path { get; private set; }
        public string Process { get; private set; }
        public TimeSpan Duration { get; private set; }

        public AppRowVM(AppMainViewModel parent, ApplicationRow row)
            : base(parent)
        {
            Id = row.Id;
            RowType = row.RowType;
            Name = row.Name;
            Path = row.Path;
            Process = row.Process;
            Duration = row.Duration;
        }
    }

    public class WebRowVM : AppDomainPauseVM
    {
        public ERowType RowType { get; private set; }
        public string Name { get; private set; }
        public TimeSpan Duration { get; private set; }

        public WebRowVM(DomainMainViewModel parent, WebRow row)
            : base(parent)
        {
            Id = row.Id;
            RowType = row.RowType;
            Name = row.Name;
            Duration = row.Duration;
        }
    }

    public class PauseRowVM : AppDomainPauseVM
    {
        /// <summary>
        /// The recorded interval, e.g. "4.3.2024 9:00 - 10:00".
        /// </summary>
        public string Interval { get; private set; }
        public TimeSpan Duration { get; private set; }

        public PauseRowVM(PauseMainViewModel parent, PauseRow row)
            : base(parent)
        {
            // Both times are printed against row.From's date; row.To's date is not shown.
            Interval = string.Format("{0:d} {0:H:mm} - {1:H:mm}", row.From, row.To);
            Duration = row.Duration;
        }
    }

    /// <summary>
    /// The last row of a list that has a further page: "Show more results".
    /// </summary>
    public class MoreVM : ViewModelBase, IListItem
    {
        public bool IsDataRow
        {
            get { return false; }
        }

        public bool IsLastRow
        {
            get { return true; }
        }

        /// <summary>
        /// A "more" row can never be selected: the setter ignores the value and the getter is
        /// always false.
        /// </summary>
        public bool IsSelected
        {
            get { return false; }
            set { }
        }

        public RelayCommand MoreCommand { get; private set; }

        public MoreVM(ListMainViewModel parent)
        {
            MoreCommand = new RelayCommand(parent.More);
        }

        /// <summary>
        /// Empty on purpose, so selecting all rows passes over this one.
        /// </summary>
        public void ChangeWithoutUpdateSelected(bool value)
        {
        }
    }
}

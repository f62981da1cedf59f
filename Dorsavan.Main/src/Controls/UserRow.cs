using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Talderia.Dorsavan.Data;

namespace Talderia.Dorsavan.Main
{
    /// <summary>
    /// A user or computer of the side panel. CheckCommand follows a tick by the user; setting
    /// IsSelected alone (from a history snapshot) changes nothing else.
    /// </summary>
    public abstract class UserOrComputerRow : ViewModelBase
    {
        private bool _isSelected;

        public long Id { get; private set; }
        public string Name { get; private set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // An equal value returns early, so re-applying a snapshot raises no needless
                // change notifications.
                if (_isSelected == value)
                {
                    return;
                }
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        public RelayCommand CheckCommand { get; private set; }

        protected UserOrComputerRow(UserOrComputer item, Action checkChanged)
        {
            Id = item.Id;
            Name = item.Name;
            // checkChanged receives no row. The IsSelected setter never calls it, so only a tick
            // runs it.
            CheckCommand = new RelayCommand(checkChanged);
        }
    }

    public class UserRow : UserOrComputerRow
    {
        /// <summary>
        /// Only user rows keep their source object; ComputerRow keeps just Id and Name.
        /// </summary>
        public User User { get; private set; }

        public UserRow(User user, Action checkChanged)
            : base(user, checkChanged)
        {
            User = user;
        }
    }

    public class ComputerRow : UserOrComputerRow
    {
        public ComputerRow(Computer computer, Action checkChanged)
            : base(computer, checkChanged)
        {
        }
    }
}

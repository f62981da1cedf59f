using System.Collections.Generic;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using Talderia.Dorsavan.Data;
using Talderia.Dorsavan.Interfaces;
using Talderia.Dorsavan.LineChartLibrary.Graph;

namespace Talderia.Dorsavan.StartScreen
{
    /// <summary>
    /// One chart of the home screen: a user's (or, with no user, all selected users') chart and
    /// totals. A click on the chart switches to that user's detail.
    /// </summary>
    public class HomeScreenItemViewModel : ViewModelBase
    {
        public User User { get; private set; }
        public GraphControlViewModel GraphVM { get; private set; }
        public NumberChartViewModel SumVM { get; private set; }

        public HomeScreenItemViewModel(IMainViewModel parent, User user)
        {
            User = user;
            GraphVM = new GraphControlViewModel(parent, () => User);
            SumVM = new NumberChartViewModel();
        }
    }

    /// <summary>
    /// The home screen: the overview of all selected users and one chart per selected user.
    /// </summary>
    public class HomeScreenViewModel : ViewModelBase
    {
        private readonly IMainViewModel _parent;

        public HomeScreenItemViewModel Overview { get; private set; }
        public ObservableCollection<HomeScreenItemViewModel> Data { get; private set; }

        public HomeScreenViewModel(IMainViewModel parent)
        {
            _parent = parent;
            Overview = new HomeScreenItemViewModel(parent, null);
            Data = new ObservableCollection<HomeScreenItemViewModel>();
        }

        /// <summary>
        /// Makes one item per user, in the given order.
        /// </summary>
        public void SetUsers(IEnumerable<User> users)
        {
            Data.Clear();
            foreach (User user in users)
            {
                Data.Add(new HomeScreenItemViewModel(_parent, user));
            }
        }
    }
}

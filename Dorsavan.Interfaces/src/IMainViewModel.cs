/*
 * Declares what a main view model offers callers: reading the home-screen state and window width,
 * applying a from/to range with its interval and optional selected time, and switching between one
 * user and all users.
 */
using System;

using Talderia.Dorsavan.Data;

namespace Talderia.Dorsavan.Interfaces
{
    public interface IMainViewModel
    {
        bool IsHomeScreen { get; }
        double MainWindowWidth { get; }
        void SetFromToAndRefreshUI(DateTime from, DateTime to, ESelectedInterval interval, TimeSpan? selectedTime, bool createHistorySnapShot);
        void SwitchToUser(long userId);
        void SwitchToAllUsers();
    }
}

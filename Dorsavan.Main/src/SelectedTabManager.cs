using Talderia.Dorsavan.Data;

namespace Talderia.Dorsavan.Main
{
    public class SelectedTabModel
    {
        /// <summary>
        /// This is a flags value, so any combination of Web, App and Pause can be set.
        /// </summary>
        public ESelectedTabs SelectedTabs { get; set; }

        public bool IsSelectedWebTab
        {
            get { return (SelectedTabs & ESelectedTabs.Web) != 0; }
        }

        public bool IsSelectedAppTab
        {
            get { return (SelectedTabs & ESelectedTabs.App) != 0; }
        }

        public bool IsSelectedPauseTab
        {
            get { return (SelectedTabs & ESelectedTabs.Pause) != 0; }
        }
    }

    /// <summary>
    /// Which of the web, application and pause tabs are open; the chart adds up the open ones.
    /// The last open tab cannot be closed.
    /// </summary>
    public class SelectedTabManager
    {
        public SelectedTabModel Model { get; private set; }

        public SelectedTabManager()
        {
            // All tabs start open.
            Model = new SelectedTabModel { SelectedTabs = ESelectedTabs.All };
        }

        public bool TryChangeWebTab(bool value)
        {
            return TryChange(ESelectedTabs.Web, value);
        }

        public bool TryChangeAppTab(bool value)
        {
            return TryChange(ESelectedTabs.App, value);
        }

        public bool TryChangePauseTab(bool value)
        {
            return TryChange(ESelectedTabs.Pause, value);
        }

        private bool TryChange(ESelectedTabs tab, bool value)
        {
            // Only the one flag is set or cleared; the other tabs keep their state.
            ESelectedTabs tabs = value ? Model.SelectedTabs | tab : Model.SelectedTabs & ~tab;
            // Refusing None keeps at least one tab open. For example, with only Pause open,
            // TryChangePauseTab(false) returns false and nothing changes.
            if (tabs == ESelectedTabs.None)
            {
                return false;
            }
            Model.SelectedTabs = tabs;
            return true;
        }
    }
}

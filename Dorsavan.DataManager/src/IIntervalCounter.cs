using Dorsavan.AppEvents;

namespace Dorsavan.DataManager
{
    /// <summary>
    /// Counts the interval between the event that starts it and the event that ends it.
    /// </summary>
    internal interface IIntervalCounter
    {
        void Start(AppEvent appEvent);
        void End(AppEvent appEvent);
    }
}

using System;

namespace Dorsavan.Configuration
{
    /// <summary>
    /// Raises ChangeEvent with the changed keys that match its filter, until it is disposed.
    /// </summary>
    public interface IConfigurationChangedNotifier : IDisposable
    {
        event EventHandler<ConfigurationChangedEventArgs> ChangeEvent;
    }
}

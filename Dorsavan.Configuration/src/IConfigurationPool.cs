using System.Text.RegularExpressions;
using Dorsavan.Constants;

namespace Dorsavan.Configuration
{
    /// <summary>
    /// A store of settings by dotted name: single and multiple values, export, import and change
    /// notification.
    /// </summary>
    public interface IConfigurationPool : ILowLevelConfigurationPool
    {
        ConfigurationProperty[] ExportToPropertyArray(Regex filter);
        void ImportFromPropertyArray(ConfigurationProperty[] propertyArray);
        void ImportConfigurationPropertySet(ConfigurationPropertySet propertySet);
        IConfigurationChangedNotifier GetChangedNotifier(Regex filter);
    }
}

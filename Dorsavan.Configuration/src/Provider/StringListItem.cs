using System;

namespace Dorsavan.Configuration.Provider
{
    /// <summary>
    /// List setting, one stored value per element; its key ends in "#". A missing value reads back as DefaultValue.
    /// </summary>
    public class StringListItem : AbstractItem<string[]>
    {
        public StringListItem(IConfigurationProvider configuration, string key, string[] defaultValue)
            : base(configuration, key, defaultValue)
        {
        }

        public override string[] GetValue()
        {
            return Configuration.GetMultipleValue(Key, DefaultValue);
        }

        public override void SetValue(string[] value)
        {
            Configuration.SetMultipleValue(Key, value);
        }
    }
}

using System;

namespace Dorsavan.Configuration.Provider
{
    /// <summary>
    /// Single text setting. A missing value reads back as DefaultValue.
    /// </summary>
    public class StringItem : AbstractItem<string>
    {
        public StringItem(IConfigurationProvider configuration, string key, string defaultValue)
            : base(configuration, key, defaultValue)
        {
        }

        public override string GetValue()
        {
            return Configuration.GetSingleValue(Key, DefaultValue);
        }

        public override void SetValue(string value)
        {
            Configuration.SetSingleValue(Key, value);
        }
    }
}

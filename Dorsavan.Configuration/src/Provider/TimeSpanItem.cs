using System;
using Dorsavan.Configuration;

namespace Dorsavan.Configuration.Provider
{
    /// <summary>
    /// A setting whose value is a TimeSpan, read and written through the provider's TimeSpan
    /// methods under this item's key.
    /// </summary>
    public class TimeSpanItem : AbstractItem<TimeSpan>
    {
        public TimeSpanItem(IConfigurationProvider configuration, string key, TimeSpan defaultValue)
            : base(configuration, key, defaultValue)
        {
        }

        /// <summary>
        /// DefaultValue is passed to the provider's reader along with the key.
        /// </summary>
        public override TimeSpan GetValue()
        {
            return Configuration.GetSingleValueTimeSpan(Key, DefaultValue);
        }

        public override void SetValue(TimeSpan value)
        {
            Configuration.SetSingleValueTimeSpan(Key, value);
        }
    }
}

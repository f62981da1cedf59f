using System;

namespace Dorsavan.Configuration.Provider
{
    /// <summary>
    /// Single yes/no setting. A missing value reads back as DefaultValue.
    /// </summary>
    public class BoolItem : AbstractItem<bool>
    {
        public BoolItem(IConfigurationProvider configuration, string key, bool defaultValue)
            : base(configuration, key, defaultValue)
        {
        }

        public override bool GetValue()
        {
            return Configuration.GetSingleValueBoolean(Key, DefaultValue);
        }

        public override void SetValue(bool value)
        {
            Configuration.SetSingleValueBoolean(Key, value);
        }
    }
}

using System;

namespace Dorsavan.Configuration.Provider
{
    /// <summary>
    /// Single whole-number setting. A missing value reads back as DefaultValue.
    /// </summary>
    public class Int32Item : AbstractItem<int>
    {
        public Int32Item(IConfigurationProvider configuration, string key, int defaultValue)
            : base(configuration, key, defaultValue)
        {
        }

        public override int GetValue()
        {
            return Configuration.GetSingleValueInt32(Key, DefaultValue);
        }

        public override void SetValue(int value)
        {
            Configuration.SetSingleValueInt32(Key, value);
        }
    }
}

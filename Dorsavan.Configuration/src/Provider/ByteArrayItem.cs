using System;

namespace Dorsavan.Configuration.Provider
{
    /// <summary>
    /// Single binary setting, stored as Base64. A missing value reads back as DefaultValue.
    /// </summary>
    public class ByteArrayItem : AbstractItem<byte[]>
    {
        public ByteArrayItem(IConfigurationProvider configuration, string key, byte[] defaultValue)
            : base(configuration, key, defaultValue)
        {
        }

        public override byte[] GetValue()
        {
            return Configuration.GetSingleValueByteArray(Key, DefaultValue);
        }

        public override void SetValue(byte[] value)
        {
            Configuration.SetSingleValueByteArray(Key, value);
        }
    }
}

/*
 * A setting whose value is a DateTime, read and written through the provider's DateTime methods
 * under this item's key.
 */
using System;
using Dorsavan.Configuration;

namespace Dorsavan.Configuration.Provider
{
    public class DateTimeItem : AbstractItem<DateTime>
    {
        public DateTimeItem(IConfigurationProvider configuration, string key, DateTime defaultValue)
            : base(configuration, key, defaultValue)
        {
        }

        /// <summary>
        /// DefaultValue is passed to the provider's reader along with the key.
        /// </summary>
        public override DateTime GetValue()
        {
            return Configuration.GetSingleValueDateTime(Key, DefaultValue);
        }

        public override void SetValue(DateTime value)
        {
            Configuration.SetSingleValueDateTime(Key, value);
        }
    }
}

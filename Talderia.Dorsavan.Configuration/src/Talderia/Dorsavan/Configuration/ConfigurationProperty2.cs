/*
 * A plain pair of a name and a string-array value that BasicConfig hands out in place of its own
 * ConfigurationProperty entries. Create returns null for a null input; otherwise it builds a new
 * instance, so reassigning that instance's Name or Value leaves the stored entry as it was.
 */
using System;

namespace Talderia.Dorsavan.Configuration
{
    public class ConfigurationProperty2
    {
        public String Name { get; set; }
        public String[] Value { get; set; }

        public ConfigurationProperty2()
        {
        }

        public ConfigurationProperty2(String name,String[] value)
        {
            this.Name = name;
            this.Value = value;
        }

        internal static ConfigurationProperty2 Create(global::Dorsavan.Configuration.ConfigurationProperty property)
        {
            ConfigurationProperty2 retval = null;
            if (property != null)
            {
                retval = new ConfigurationProperty2(property.Name, property.Value);
            }
            return retval;
        }
    }
}

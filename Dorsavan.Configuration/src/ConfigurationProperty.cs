/*
 * A setting as a dotted name with one or more string values, the form in which the pool exports
 * and compares settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dorsavan.Configuration
{
    [Serializable]
    public class ConfigurationProperty
    {
        public ConfigurationProperty()
        {
        }

        /// <summary>
        /// With params, ("a.b", "x") stores a one-element array.
        /// </summary>
        public ConfigurationProperty(string name, params string[] value)
        {
            this.Name = name;
            this.Value = value;
        }

        /// <summary>
        /// Copies the sequence into an array.
        /// </summary>
        public ConfigurationProperty(string name, IEnumerable<string> value)
            : this(name, value.ToArray())
        {
        }

        public string Name { get; set; }
        public string[] Value { get; set; }
    }
}

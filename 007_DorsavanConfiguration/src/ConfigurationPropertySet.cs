using System;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Dorsavan.Configuration
{
    /// <summary>
    /// Serializable snapshot of a set of properties; RegexOptions is listed as a known type so the
    /// ClearRegex field can be serialized.
    /// </summary>
    [Serializable]
    [KnownType(typeof(RegexOptions))]
    public class ConfigurationPropertySet
    {
        public ConfigurationProperty[] PropertyArray { get; set; }
        public string Description { get; set; }
        public DateTime DateTime { get; set; }
        public Regex ClearRegex { get; set; }
    }
}

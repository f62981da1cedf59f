using System.Collections.Generic;

namespace Dorsavan.Configuration
{
    /// <summary>
    /// A settings file as XmlSerializer reads and writes it: the settings to import on a client,
    /// with the regex of those to clear and the time it was made.
    /// </summary>
    public class XmlSetting
    {
        public string DateTime { get; set; }
        public string ClearRegex { get; set; }
        public string Description { get; set; }
        public List<Property> Properties { get; set; }

        public XmlSetting()
        {
            Properties = new List<Property>();
        }

        public class Property
        {
            public string Name { get; set; }
            public string[] Value { get; set; }
        }
    }
}

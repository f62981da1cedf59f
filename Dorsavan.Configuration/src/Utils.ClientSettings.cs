using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Dorsavan.Constants;

namespace Dorsavan.Configuration
{
    public static partial class Utils
    {
        /// <summary>
        /// Writes the client settings file (an XmlSetting) of the ClientManagementService: the
        /// settings given, and the entry Common.SETTING_UNIBASE_PATH, whose value the service
        /// replaces with the password hash when it hands the file out. A client that imports the
        /// file clears only these names (ClearRegex), so its own settings of the same kind stay.
        /// </summary>
        public static void SaveXmlFile(List<ConfigurationProperty> settings, string path)
        {
            var setting = new XmlSetting
            {
                DateTime = DateTime.Now.ToLogFormat(),
                ClearRegex = "^(" + string.Join("|", settings.Select(p => Regex.Escape(p.Name))) + ")$"
            };
            setting.Properties.AddRange(settings.Select(p => new XmlSetting.Property { Name = p.Name, Value = p.Value }));
            setting.Properties.Add(new XmlSetting.Property { Name = Common.SETTING_UNIBASE_PATH, Value = new[] { string.Empty } });

            using (var writer = new StreamWriter(path, false, Encoding.UTF8))
            {
                new XmlSerializer(typeof(XmlSetting)).Serialize(writer, setting);
            }
        }
    }
}

/*
 * Reads each configured client-setting XML file and deserializes it into an XmlSetting. Each one
 * is mapped to a ConfigurationPropertySet keyed by a CategoryIdVersionRegion, and all are returned
 * together in one GetSettingResult. File names come from the configuration provider, and file
 * reads go through the file-system provider; both are given to the constructor. Files that do not
 * exist are skipped. Any exception while handling one file is logged and the loop moves on, so
 * other files still contribute. Properties with repeated names are merged, and the Unibase entry's
 * value is replaced by a Base64 password hash.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using Dorsavan.Configuration;
using Dorsavan.Configuration.Provider;
using Dorsavan.Constants;
using Dorsavan.FileSystem;
using Dorsavan.Configuration.Security;

namespace Dorsavan.ClientManagementService {
    internal class ClientSettingXmlProvider {
        private IConfigurationProvider _configurationProvider;
        private IFileSystemProvider _fileSystemProvider;

        /// <summary>
        /// Both providers are required; a null for either throws ArgumentNullException before any
        /// field is set.
        /// </summary>
        internal ClientSettingXmlProvider(IFileSystemProvider fileSystemProvider, IConfigurationProvider configurationProvider) {
            if (configurationProvider == null) {
                throw new ArgumentNullException("configurationProvider");
            }
            if (fileSystemProvider == null) {
                throw new ArgumentNullException("fileSystemProvider");
            }

            _fileSystemProvider = fileSystemProvider;
            _configurationProvider = configurationProvider;
        }

        /// <summary>
        /// ClientSetting.xmlから設定ファイルを取得する
        /// 取得した後に、ConfigurationPropertySet型のオブジェクトにマッピングし、呼び出し元に返却する
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        internal GetSettingResult GetSetting(List<CategoryVersionParameter> parameters) {

            string[] clientSettingFileNames = this._configurationProvider.Local.ClientManagementService.ClientSettingFileName.GetValue();
            // An empty or null name list throws, unlike an individual missing file, which is only
            // skipped.
            if (clientSettingFileNames == null || clientSettingFileNames.Count() == 0) {
                throw new Exception("Invalid setting configuration");
            }

            GetSettingResult result = new GetSettingResult();
            // Sized for one entry per file name. A file whose key equals an earlier one replaces
            // it through the indexer assignment below.
            var dic = new Dictionary<CategoryIdVersionRegion, ConfigurationPropertySet>(clientSettingFileNames.Length);

            foreach (string clientSettingFileName in clientSettingFileNames) {
                try {
                    if (!_fileSystemProvider.ExistsFile(clientSettingFileName)) {
                        continue;
                    }

                    // 当該ファイルを取得する
                    string settingFile = _fileSystemProvider.ReadAllText(clientSettingFileName);

                    XmlSerializer serializer = new XmlSerializer(typeof(XmlSetting));
                    // デシリアライズ
                    XmlSetting setting;
                    // DTD processing is prohibited and no resolver is set, so the settings text
                    // cannot pull in external entities or documents.
                    XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    using (TextReader reader = new StringReader(settingFile)) {
                        using (XmlReader xmlReader = XmlReader.Create(reader, readerSettings)) {
                            setting = (XmlSetting)serializer.Deserialize(xmlReader);
                        }
                    }

                    // Id and ServerVersion are fixed, so keys from different files differ only by
                    // their ClearRegex text.
                    CategoryIdVersionRegion key = new CategoryIdVersionRegion {
                        Id = "1",
                        Regex = setting.ClearRegex.ToString(),
                        ServerVersion = ""
                    };

                    var value = new ConfigurationPropertySet();
                    // Parsed with the invariant culture, so the XML date format does not depend on
                    // the server locale. An unparsable date throws, and the catch skips this file.
                    value.DateTime = DateTime.Parse(setting.DateTime, CultureInfo.InvariantCulture);
                    // An invalid pattern throws here, which also drops the whole file.
                    value.ClearRegex = new Regex(setting.ClearRegex);
                    value.Description = setting.Description;

                    WriteLog("xml properties (count ", setting.Properties.Count, ")");
                    var properties = new Dictionary<string, ConfigurationProperty>(setting.Properties.Count);
                    foreach (var property in setting.Properties) {
                        // Repeated names are merged with ConcatArrays into the first property of
                        // that name, so the result holds one property per name.
                        if (!properties.ContainsKey(property.Name)) {
                            properties.Add(property.Name, new ConfigurationProperty(property.Name, property.Value));
                        } else {
                            var lastProperty = properties[property.Name];
                            lastProperty.Value = Dorsavan.Constants.Utils.ConcatArrays(lastProperty.Value, property.Value);
                        }
                    }

                    //● Unibaseパスワードクリア処理
                    if (properties.ContainsKey("local.common.unibase-0")) {
                        var passwordManager = new PasswordManager(_configurationProvider);
                        // The hash object is disposed after its Data is encoded, so the property
                        // keeps only the Base64 string.
                        using (var password = passwordManager.GetPasswordHash()) {
                            properties["local.common.unibase-0"].Value = new string[] { Convert.ToBase64String(password.Data) };
                        }
                    }

                    // Stored only once complete, so a file that fails gives no entry.
                    value.PropertyArray = properties.Values.ToArray();
                    dic[key] = value;

                    WriteLog("final properties count", properties.Count);

                } catch (Exception ex) {
                    // Logs the full exception text and continues with the next file name.
                    WriteLog("Exception", ex.ToString());
                }
            }

            // Keys and Values come from the same unchanged dictionary, so the two arrays line up
            // index by index.
            result.CategoryIdVersionRegion = dic.Keys.ToArray();
            result.ConfigurationPropertySet = dic.Values.ToArray();

            // Integrity is returned as an empty array; no integrity data is computed here.
            result.Integrity = new byte[] { };
            return result;
        }

        /// <summary>
        /// Forwards every argument to LogUtils with the fixed tag WcfServerCore.
        /// </summary>
        public static void WriteLog(params object[] objParams) {
            LogUtils.WriteLog("WcfServerCore", objParams);
        }
    }
}

/*
 * Periodically pulls configuration sets for this client and imports them into the local
 * configuration pool. Run either waits for DieSignal (rank "master") or schedules
 * DownloadConfigurationJob on a cron trigger, and each firing calls TriggerGetSetting.
 * TriggerGetSetting fetches sets through GetSettings, takes the "local.common.unibase-0" property
 * out as a password hash, imports the rest and broadcasts ConfigurationHasChangedEvent. Sets come
 * either from the client management service helper or from cloud storage, where each file is
 * decoded with the data password, deserialized from XML into XmlSetting and converted to a
 * ConfigurationPropertySet. All runs share the plugin's _configuration provider and the lazily
 * created _cloudClient.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Dorsavan.AppEvents;
using Dorsavan.AppLog;
using Dorsavan.Cloud;
using Dorsavan.ClientManagementServiceCommunicationHelper;
using Dorsavan.Configuration;
using Dorsavan.Configuration.Provider;
using Dorsavan.Configuration.Security;
using Dorsavan.Scheduler;
using Dorsavan.Scheduler.Triggers;
using Dorsavan.ServicePluginManager;
using Dorsavan.SystemCommunication;
using Dorsavan.Utils;
using System.Globalization;

namespace Dorsavan.SettingManager
{
    /// <summary>
    /// Je pouze periodicky se stahujici plugin pro stazeni konfigurace. 
    /// </summary>
    public class SettingManagerPlugin : PluginCore
    {
        /// <summary>
        /// Event code sent in an OperationEvent through CommunicationFactory once at least one set
        /// has been imported.
        /// </summary>
        private const int ConfigurationHasChangedEvent = 3100;

        IConfigurationProvider _configuration;
        CloudClient _cloudClient;

        /// <summary>
        /// The parameterless constructor builds its own ConfigurationProvider, and the second
        /// overload accepts any IConfigurationProvider.
        /// </summary>
        public SettingManagerPlugin() : this(new ConfigurationProvider())
        {
        }

        public SettingManagerPlugin(IConfigurationProvider configurationProvider)
        {
            // ModuleName is attached to the exception reports that
            // DownloadConfigurationJob.Execute sends.
            base.ModuleName = "SettingManager";
            _configuration = configurationProvider;
        }

        public override void Run(object objParam)
        {
            WriteLog("SettingManagerPlugin.DoWorkInternal() start");
            String rank = _configuration.Configuration.Common.Rank.GetValue();
            // A plugin whose Common.Rank is exactly "master" downloads nothing and only blocks
            // until DieSignal is set. Any other value, including "Master" in a different letter
            // case, goes on to schedule the job.
            if (rank == "master")
            {
                WriteLog("SettingManagerPlugin.DoWorkInternal() master");
                base.DieSignal.WaitOne();
                return;
            }
            
            String cronExpression = _configuration.Configuration.SettingManager.TriggerCron.GetValue();
            // The scheduler lives only inside this using block, which stays open while WaitOne
            // blocks, so the job can fire until DieSignal is set. The scheduler is disposed right
            // after.
            using (IScheduler scheduler = SchedulerFactory.GetScheduler(null))
            {
                // The job keeps a reference back to this plugin and calls TriggerGetSetting on it
                // at each cron firing.
                DownloadConfigurationJob jobDownload = new DownloadConfigurationJob(this);
                ITrigger triggerDownload = TriggerFactory.CreateCronTrigger("triggerCronDownload", cronExpression);
                scheduler.ScheduleJob(jobDownload, triggerDownload);

                base.DieSignal.WaitOne();
                WriteLog("SettingManagerPlugin.DoWorkInternal() die set");
            }
            WriteLog("SettingManagerPlugin.DoWorkInternal() end");
        }

        #region DownloadConfiguration Job
        /// <summary>
        /// Interni trida obsahujici naplanovanou akci - stazeni a zpracovani nastaveni
        /// </summary>
        internal class DownloadConfigurationJob : ISchedulerJob
        {
            private string _jobName;
            protected ConfigurationProvider _configuration;
            protected SettingManagerPlugin _plugin;
            public DownloadConfigurationJob(SettingManagerPlugin plugin)
                : this(plugin, "DownloadConfigurationJob")
            {                
            }

            public DownloadConfigurationJob(SettingManagerPlugin plugin, string jobName)
            {
                _plugin = plugin;
                _jobName = jobName;
                _configuration = new ConfigurationProvider();
            }

            /// <summary>
            /// An exception from a download run is logged locally and reported through AppLogClient
            /// with the module name, then swallowed, so it does not leave Execute.
            /// </summary>
            public void Execute(object context)
            {
                try
                {
                    _plugin.TriggerGetSetting();
                }
                catch (Exception ex)
                {
                    _plugin.WriteLog(ex);
                    AppLogClient.QuickSendException(ex, new Property("PluginModuleName", _plugin.ModuleName));
                }
            }

            /// <summary>
            /// Returns the name given to the constructor, which is "DownloadConfigurationJob" for
            /// the one-argument overload.
            /// </summary>
            public string JobName
            {
                get { return _jobName; }
            }
        }

        /// <summary>
        /// Runs one download-and-import cycle. A null from GetSettings ends it without importing or
        /// signalling, and an empty list imports nothing and sends no event.
        /// </summary>
        public void TriggerGetSetting()
        {
            WriteLog("DownloadConfigurationJob.Execute() start");

            List<ConfigurationPropertySet> configurationSets = GetSettings();

            if (configurationSets == null)
                return;

            WriteLog("DownloadConfigurationJob.Execute() import configuration sets count", configurationSets.Count);
            Boolean isChanged = false;
            String passwordHashStr;
            // ImportSetting sets isChanged to true as soon as one set is imported, so the event is
            // sent whenever the list held at least one set.
            ImportSetting(configurationSets, out passwordHashStr, ref isChanged);

            // The hash is stored only when a set carried the hash property.
            // Convert.FromBase64String throws FormatException on a non-Base64 value after the sets
            // are already imported, and that exception reaches Execute's handler. The
            // SensitiveByteArray holding the decoded bytes is disposed right after
            // SavePasswordHash.
            if (passwordHashStr != null)
            {
                PasswordManager pm = new PasswordManager(_configuration);
                using (SensitiveByteArray sba = new SensitiveByteArray(Convert.FromBase64String(passwordHashStr)))
                {
                    pm.SavePasswordHash(sba);
                }
            }

            if (isChanged)
            {
                WriteLog("DownloadConfigurationJob.Execute() send signal");
                //dame vedet vsem o zmene nastaveni
                CommunicationFactory.SendEvent(new OperationEvent(ConfigurationHasChangedEvent));
            }
        }

        /// <summary>
        /// Imports the sets in list order. passwordHashStr is reset to null first and is
        /// overwritten by every set that holds the hash property, so the last such set wins.
        /// </summary>
        private void ImportSetting(List<ConfigurationPropertySet> configurationSets, out string passwordHashStr, ref bool isChanged)
        {
            passwordHashStr = null;
            foreach (ConfigurationPropertySet set in configurationSets)
            {
                //musim delat novy zaznam v muj seznam, abych nezkazil ten z nastaveni
                List<ConfigurationProperty> properties = new List<ConfigurationProperty>(set.PropertyArray);

                //Vypisu si patterny
                WriteLog("Regex ", set.ClearRegex);
                //Vypisu si vlastnosti
                WriteLog("Properties count", properties.Count);

                // Must run before the import, because it replaces set.PropertyArray with the
                // filtered copy, which keeps the hash property out of the pool.
                FilterPasswordHash(ref passwordHashStr, set, properties);

                _configuration.ConfigurationPool.ImportConfigurationPropertySet(set);

                if (!isChanged)
                {
                    isChanged = true;
                }
            }
        }

        /// <summary>
        /// Loops over the set's original array while removing from the separate properties list, so
        /// the removal never disturbs the loop. Example: the array [A, local.common.unibase-0, B]
        /// gives passwordHashStr the first value of the hash property, and PropertyArray becomes
        /// [A, B]. Only Value[0] of the hash is kept, and every other property is written to the
        /// log.
        /// </summary>
        private void FilterPasswordHash(
            ref string passwordHashStr
            , ConfigurationPropertySet propSet
            , List<ConfigurationProperty> properties)
        {
            foreach (ConfigurationProperty cp in propSet.PropertyArray)
            {
                //pokud je to ta vlastnost, kterou hledam, pak se o ni postaram
                //jedna se o UNIBASE_PASSWORD_HASH
                if (cp.Name == "local.common.unibase-0")
                {
                    passwordHashStr = cp.Value[0];
                    properties.Remove(cp);
                    continue;
                }
                //Vypisu si jak vypada
                WriteLog(cp.Name, cp.Value);
            }
            propSet.PropertyArray = properties.ToArray();
        }

        /// <summary>
        /// "cloud" reads the sets from cloud storage. "direct" and any other value go to the client
        /// management service.
        /// </summary>
        private List<ConfigurationPropertySet> GetSettings()
        {
            switch (_configuration.Configuration.Common.ClientCommunicationType.GetValue())
            {
                case "direct":
                default:
                    return GetSettingFromCms();
                case "cloud":
                    return GetSettingFromCloud();
            }
        }

        #endregion

        #region Integration with CMS SOAP

        private List<ConfigurationPropertySet> GetSettingFromCms()
        {
            ConfigurationPropertySet[] outputCps;
            ClientManagementServiceCommunicationHelper.ClientManagementServiceCommunicationHelper cmsHelper = new ClientManagementServiceCommunicationHelper.ClientManagementServiceCommunicationHelper(_configuration);

            // A communication password is negotiated before settings are requested. OK and
            // ERR_SMS_PASSWORD_ILLEGAL_VALUE both let the request continue, and any other code
            // throws, ending the run in Execute's handler.
            int errcode = cmsHelper.NewComunicationSecurity();
            WriteLog("vysledek pokusu o ustaveni komunikacniho hesla", errcode);
            if (errcode != (int)ClientManagementServiceCommunicationHelper.Enums.ResponceCodeEnum.OK
                && errcode != (int)ClientManagementServiceCommunicationHelper.Enums.ResponceCodeEnum.ERR_SMS_PASSWORD_ILLEGAL_VALUE)
            {
                throw new Exception(String.Format("Nepodařilo se získat komunikační heslo. Chyba: {0}", errcode));
            }
            WriteLog("DownloadConfigurationJob.GetSettings() get setting");
            // A non-OK code from GetSetting is only logged and turned into null, which
            // TriggerGetSetting treats as nothing to import.
            if (cmsHelper.GetSetting("", out outputCps) == (int)ClientManagementServiceCommunicationHelper.Enums.ResponceCodeEnum.OK)
            {
                return outputCps.ToList();
            }
            else
            {
                WriteLog("DownloadConfigurationJob.GetSettings() get setting error");
            }
            return null;
        }
        #endregion

        #region Integration with Cloud

        private List<ConfigurationPropertySet> GetSettingFromCloud()
        {
            // The cloud client is created on first use and kept in the field for later runs.
            if (_cloudClient == null)
            {
                _cloudClient = new CloudClient(_configuration);
            }

            PasswordManager pm = new PasswordManager(_configuration);

            //nejdriv zkusim najit komunikacni soubory podle jmen ktere skutecne v cloudu vytvorily
            List<CloudClient.DataId> cloudItems = GetSettingFilesFromRegistry();

            //kdyz nic nenajdu, tak je zde pravdepodobne nejaka chyba administratora - musim to zkusit podle jmena media
            List<ConfigurationPropertySet> result;
            // The first pass tries only the configured file keys and does not fall back to older
            // versions. Only if none of them yields a set does it list the settings in the cloud
            // and retry with version fallback. The second pass's result is returned even if it is
            // empty as well.
            if (!ProcessListFromCloud(pm, cloudItems, out result, false))
            {
                cloudItems = _cloudClient.ListSettings();
                ProcessListFromCloud(pm, cloudItems, out result, true);
            }
            return result;
        }

        /// <summary>
        /// Builds one key per configured setting file. Path.GetFileName drops the directory part,
        /// the name goes through GetSettingsPath, and ".zip" is appended. For example, a configured
        /// "dir\client1" becomes GetSettingsPath("client1") + ".zip". Version stays unset.
        /// </summary>
        private List<CloudClient.DataId> GetSettingFilesFromRegistry()
        {
            var files = _configuration.Local.ClientManagementService.ClientSettingFileName.GetValue();

            List<CloudClient.DataId> cloudItems = new List<CloudClient.DataId>(files.Length);
            foreach (string file in files)
            {
                String fileName = System.IO.Path.GetFileName(file);
                cloudItems.Add(new CloudClient.DataId
                {
                    Key = String.Format("{0}.zip", _cloudClient.GetSettingsPath(fileName))
                });
            }
            return cloudItems;
        }

        /// <summary>
        /// Returns true when at least one item produced a set. propSets gathers every successful
        /// set, so the sets that did load are kept even when others fail. Each item is tried once,
        /// or, with processVersions, again through GetNextSetting until a version succeeds or none
        /// is returned.
        /// </summary>
        private bool ProcessListFromCloud(PasswordManager pm, List<CloudClient.DataId> items, out List<ConfigurationPropertySet> propSets, bool processVersions)
        {
            bool result = false;
            propSets = new List<ConfigurationPropertySet>(items.Count);
            foreach (CloudClient.DataId itemWithVersions in items)
            {
                CloudClient.DataId item = itemWithVersions;
                bool success = false;  
                do
                {
                    try
                    {
                        byte[] data = _cloudClient.GetSetting(item);
                        string dataStr = DataFromNetSequence(pm, data);
                        XmlSetting setting = DeserializeXmlSetting(dataStr);
                        ConfigurationPropertySet cps = CreatePropertySet(setting);
                        propSets.Add(cps);
                        success = true;
                    }
                    catch (Exception ex)
                    {
                        // A failure in the fetch, decoding, XML parsing or conversion lands here,
                        // and the key and version go into the report.
                        WriteLog(ex);
                        AppLogClient.QuickSendException(
                            ex
                            , new Property("AS3Key", item.Key)
                            , new Property("AS3Version",  item.Version == null ? "(null)" : item.Version));
                        // Asks for the version after the one that failed, so the loop ends on
                        // success or when no older version is left.
                        item = (processVersions ? _cloudClient.GetNextSetting(item) : null);
                    }
                } while (!success && item != null);
                if (success)
                {
                    result = true;
                }
            }
            return result;
        }

        private static XmlSetting DeserializeXmlSetting(string xmlData)
        {
            XmlSerializer ser = new XmlSerializer(typeof(XmlSetting));
            XmlSetting result;
            // DTDs are prohibited and no resolver is set, so a document with a DOCTYPE throws
            // instead of being parsed and no external entities are loaded. The caller handles that
            // throw like any other bad file.
            XmlReaderSettings readerSettings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null
            };
            using (System.IO.TextReader tr = new System.IO.StringReader(xmlData))
            using (XmlReader xr = XmlReader.Create(tr, readerSettings))
            {
                result = (XmlSetting)ser.Deserialize(xr);
            }
            return result;
        }

        /// <summary>
        /// Turns the downloaded bytes back into XML text by passing them through
        /// NetUtils.DataFromNetSequence with the data password from PasswordManager. The
        /// SecureString is disposed as soon as that call returns.
        /// </summary>
        private static string DataFromNetSequence(PasswordManager pm, byte[] data)
        {
            String result = null;
            //vezmu si pamet
            using (System.IO.MemoryStream source = new System.IO.MemoryStream(data))
            {
                using (System.IO.MemoryStream target = new System.IO.MemoryStream())
                {
                    using (System.Security.SecureString securePassword = pm.GetDataPassword())
                    {
                        NetUtils.DataFromNetSequence(source, target, securePassword);
                    }
                    //posunu se na zacatek dat, aby se mohla cist
                    target.Position = 0;
                    result = target.ReadString();
                }
            }

            return result;
        }

        /// <summary>
        /// Converts the deserialized XML into a property set. DateTime is parsed with the invariant
        /// culture and ClearRegex is compiled only when present. A malformed date or pattern
        /// throws, and ProcessListFromCloud then counts the file as failed.
        /// </summary>
        private ConfigurationPropertySet CreatePropertySet(XmlSetting setting)
        {
            ConfigurationPropertySet cps = new ConfigurationPropertySet();
            if (setting.DateTime != null)
            {
                cps.DateTime = DateTime.Parse(setting.DateTime, System.Globalization.CultureInfo.InvariantCulture);
            }

            if (setting.ClearRegex != null)
            {
                cps.ClearRegex = new Regex(setting.ClearRegex);
            }

            cps.Description = setting.Description;

            WriteLog("xml properties (count ", setting.Properties.Count, ")");
            Dictionary<String, ConfigurationProperty> properties = new Dictionary<string, ConfigurationProperty>(setting.Properties.Count);
            foreach (XmlSetting.Property item in setting.Properties)
            {
                // Entries that share a name are merged into one property. For example, two entries
                // "x" with values ["a"] and ["b"] become one property "x" whose value is
                // ConcatArrays(["a"], ["b"]).
                if (!properties.ContainsKey(item.Name))
                {
                    properties.Add(item.Name, new ConfigurationProperty(item.Name, item.Value));
                }
                else
                {
                    ConfigurationProperty cp = properties[item.Name];
                    cp.Value = Constants.Utils.ConcatArrays(cp.Value, item.Value);
                }
            }
            cps.PropertyArray =properties.Values.ToArray();
            WriteLog("final properties (count ", cps.PropertyArray.Length, ")");
            return cps;
        }

        #endregion
    }
}

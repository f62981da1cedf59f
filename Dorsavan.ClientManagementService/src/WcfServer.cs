/*
 * Exposes the client management operations as a single-instance WCF service and registers the host
 * as a Windows service. Each operation checks its workstation and Parameter arguments, then parses
 * named properties from the Parameter bag. It reports the workstation to a shared
 * LastActivityMonitor and hands the parsed values to WcfServerCore. The same Parameter object goes
 * back to the caller by ref, so results are written into it as properties, with Stat carrying the
 * outcome. Failures inside an operation's try block are caught, logged locally and sent through
 * AppLogClient instead of being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Dorsavan.AppEvents;
using Dorsavan.Configuration;
using Dorsavan.Configuration.Computer;
using Dorsavan.Configuration.Provider;
using Dorsavan.Constants;
using Dorsavan.FileSystem;
using System.Globalization;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using Dorsavan.AppLog;

namespace Dorsavan.ClientManagementService
{
    /// <summary>
    /// One instance serves every call, so _serviceCore and _lastActivityMonitor are shared by all
    /// workstations; ConcurrencyMode is left at its default, under which WCF lets only one call at
    /// a time into the instance.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class WcfServer : IWcfServer
    {
        private WcfServerCore _serviceCore;
        private LastActivityMonitor _lastActivityMonitor = new LastActivityMonitor();

        #region constructor

        /// <summary>
        /// Builds the concrete providers itself, reading the communication-security database
        /// connection string from local configuration; the provider constructor opens that
        /// database, so a blank setting throws here, before any call is served.
        /// </summary>
        public WcfServer()
        {
            FileSystemProvider fileSystemProvider = new FileSystemProvider();
            ConfigurationProvider configurationProvider = new ConfigurationProvider();

            string connectionString = configurationProvider.Local.ClientManagementService.CommunicationSecurityDb.GetValue();
            WorkstationCommunicationSecurityProvider workstationPasswordProvider = new WorkstationCommunicationSecurityProvider(connectionString);

            _serviceCore = new WcfServerCore(fileSystemProvider, configurationProvider, workstationPasswordProvider);
        }

        /// <summary>
        /// Lets callers supply the three providers; _lastActivityMonitor is still created by its
        /// field initializer, which runs for both constructors.
        /// </summary>
        public WcfServer(Dorsavan.FileSystem.IFileSystemProvider fileSystemProvider, Dorsavan.Configuration.Provider.IConfigurationProvider configurationProvider, IWorkstationCommunicationSecurityProvider workstationPasswordProvider)
        {
            _serviceCore = new WcfServerCore(fileSystemProvider, configurationProvider, workstationPasswordProvider);
        }

        #endregion

        #region public methods

        public void NewComunicationSecurity(Workstation workstation, ref Dorsavan.AppEvents.Parameter @params)
        {
            if (workstation == null)
            {
                throw new ArgumentNullException("workstation");
            }
            if (@params == null)
            {
                throw new ArgumentNullException("param");
            }

            try
            {
                string encryptedSecret = ParseString("String1", @params);
                int op = ParseInt("Int1", @params);
                // Only operation code 1 is accepted; any other Int1 value, such as 2, throws and
                // is reported as Stat 1.
                if (op != 1)
                {
                    throw new ArgumentOutOfRangeException("params.Int1");
                }

                // HeartBeat is called only after the request parameters have parsed, so a
                // malformed request never reaches it.
                _lastActivityMonitor.HeartBeat(workstation.WorkstationCode);

                string result = _serviceCore.NewComunicationSecurityInternal(encryptedSecret, workstation);
                if (result == null)
                {
                    SetParameter(@params, "Stat", "0");
                }
                else
                {
                    SetParameter(@params, "Stat", "2");
                    SetParameter(@params, "ErrCode", "123");
                }
            }
            catch (Exception ex)
            {
                SetParameter(@params, "Stat", "1");
                SetParameter(@params, "ExcType", ex.ToString());

                WriteLog(ex);
                AppLogClient.QuickSendException(ex);
            }
        }

        /// <summary>
        /// Parses the timestamp in String1 with the invariant culture and hands it, the check code
        /// and the password to the core. Stat is 0 whenever the core returns without throwing,
        /// because its outcome is not inspected; any exception gives Stat 1.
        /// </summary>
        public void ChangeCommunicationSecurity(Workstation workstation, ref Dorsavan.AppEvents.Parameter @params)
        {
            if (workstation == null)
            {
                throw new ArgumentNullException("workstation");
            }
            if (@params == null)
            {
                throw new ArgumentNullException("param");
            }

            try
            {
                DateTime time = ParseDateTime("String1", @params);
                // String2 (the check code) and String3 (the new password, encrypted) are read
                // without a null check on the match; an absent property throws and is reported as
                // Stat "1".
                string checkCode = @params.PropertyCollection.Find(x => x.Name == "String2").Value;
                string password = @params.PropertyCollection.Find(x => x.Name == "String3").Value;

                int op = ParseInt("Int1", @params);
                if (op != 1)
                {
                    throw new ArgumentOutOfRangeException("param.Int1");
                }

                _lastActivityMonitor.HeartBeat(workstation.WorkstationCode);

                _serviceCore.ChangeCommunicationSecurityInternal(workstation, time, password, checkCode);
                
                SetParameter(@params, "Stat", "0");
            }
            catch (Exception ex)
            {
                SetParameter(@params, "Stat", "1");
                SetParameter(@params, "ExcType", ex.ToString());

                WriteLog(ex);
                AppLogClient.QuickSendException(ex);
            }
        }

        /// <summary>
        /// Unlike the other operations this has no try block, so an exception from HeartBeat or the
        /// core propagates to WCF and no Stat is written. A non-null version string yields ProtVers
        /// 1 and Stat 0; null yields Stat 2 with ErrCode 123. The version text itself is not put
        /// into the reply.
        /// </summary>
        public void CheckVersion(Workstation workstation, ref Dorsavan.AppEvents.Parameter @params)
        {
            if (workstation == null)
            {
                throw new ArgumentNullException("workstation");
            }
            if (@params == null)
            {
                throw new ArgumentNullException("param");
            }

            _lastActivityMonitor.HeartBeat(workstation.WorkstationCode);

            string softwareVersion = _serviceCore.CheckVersionInternal(workstation.WorkstationCode);
            if (softwareVersion != null)
            {
                SetParameter(@params, "ProtVers", "1");
                SetParameter(@params, "Stat", "0");
            }
            else
            {
                SetParameter(@params, "Stat", "2");
                SetParameter(@params, "ErrCode", "123");
            }
        }
        /// <summary>
        /// Receives one part of an upload in waDataPart and passes it to the core together with the
        /// serialized request and the Inte value. The return value is 0 on every path that does not
        /// throw, so callers must read Stat for the outcome.
        /// </summary>
        public int StoreWaData(Workstation workstation, ref Dorsavan.AppEvents.Parameter @params, byte[] waDataPart)
        {
            if (workstation == null)
            {
                throw new ArgumentNullException("workstation");
            }
            if (@params == null)
            {
                throw new ArgumentNullException("@params");
            }
            if (waDataPart == null)
            {
                throw new ArgumentNullException("waDataPart");
            }

            try
            {
                #region read params

                // Int1 (offset) and Int3 (total size) place the part in the file; Int2 is parsed
                // only to reject requests where it is missing or not an integer.
                int offset = ParseInt("Int1", @params);
                ParseInt("Int2", @params);
                int totalSize = ParseInt("Int3", @params);
                string integrity = ParseString("Inte", @params);

                #endregion

                _lastActivityMonitor.HeartBeat(workstation.WorkstationCode);

                // The parameter bag is serialized as received, before Stat or ExcType is set, so
                // the bytes hold only the request properties.
                byte[] body = @params.ToBytes();

                _serviceCore.StoreWaDataInternal(workstation, waDataPart, body, integrity, offset, totalSize);

                SetParameter(@params, "Stat", "0");
            }
            catch (Exception ex)
            {
                SetParameter(@params, "Stat", "1");
                SetParameter(@params, "ExcType", ex.ToString());

                WriteLog(ex);
                AppLogClient.QuickSendException(ex);
            }

            return 0;
        }

        /// <summary>
        /// Follows the same flow as StoreWaData for one part of a zip file: Int1 is the offset,
        /// Int3 the total size, Int2 is only checked to be an integer, Inte is passed through, and
        /// 0 is returned.
        /// </summary>
        public int StoreAppData(Workstation workstation, ref Dorsavan.AppEvents.Parameter @params, byte[] zipFile)
        {
            if (workstation == null)
            {
                throw new ArgumentNullException("workstation");
            }
            if (@params == null)
            {
                throw new ArgumentNullException("@params");
            }
            if (zipFile == null)
            {
                throw new ArgumentNullException("zipFile");
            }

            try
            {
                #region read params

                int offset = ParseInt("Int1", @params);
                ParseInt("Int2", @params);
                int totalSize = ParseInt("Int3", @params);
                string integrity = ParseString("Inte", @params);

                #endregion

                _lastActivityMonitor.HeartBeat(workstation.WorkstationCode);

                byte[] body = @params.ToBytes();

                _serviceCore.StoreAppDataInternal(workstation, zipFile, body, integrity, offset, totalSize);

                SetParameter(@params, "Stat", "0");
            }
            catch (Exception ex)
            {
                SetParameter(@params, "Stat", "1");
                SetParameter(@params, "ExcType", ex.ToString());

                WriteLog(ex);
                AppLogClient.QuickSendException(ex);
            }

            return 0;
        }

        /// <summary>
        /// Returns one chunk of the MSI package named by the GUID in String1. The reply replaces
        /// Int1 and Int2 with the offset and size reported by the core and sets Int3 to the total
        /// file size, with which a client can tell when it has read the whole file.
        /// </summary>
        public int GetMsiFile(Workstation workstation, ref Dorsavan.AppEvents.Parameter @params, out byte[] msiPart)
        {
            if (workstation == null)
            {
                throw new ArgumentNullException("workstation");
            }
            if (@params == null)
            {
                throw new ArgumentNullException("@params");
            }

            try
            {
                #region read params

                Guid packageCode = ParseGuid("String1", @params);
                int offset = ParseInt("Int1", @params);
                int size = ParseInt("Int2", @params);

                // Negative offsets and sizes of zero or less are rejected before the core is
                // called; both end as Stat 1 through the catch below.
                if (offset < 0)
                {
                    throw new ArgumentOutOfRangeException("");
                }
                if (size <= 0)
                {
                    throw new ArgumentOutOfRangeException("");
                }

                #endregion

                _lastActivityMonitor.HeartBeat(workstation.WorkstationCode);

                GetMsiFileResult fileResult = _serviceCore.GetMsiFileInternal(packageCode, offset, size);

                msiPart = fileResult.MsiPart;

                SetParameter(@params, "Int1", fileResult.Offset.ToString());
                SetParameter(@params, "Int2", fileResult.Size.ToString());
                SetParameter(@params, "Int3", fileResult.TotalFileSize.ToString());
                SetParameter(@params, "Stat", "0");
            }
            catch (Exception ex)
            {
                // An out parameter must be assigned on every path, so the failure path sets it to
                // null.
                msiPart = null;

                SetParameter(@params, "Stat", "1");
                SetParameter(@params, "ExcType", ex.ToString());

                WriteLog(ex);
                AppLogClient.QuickSendException(ex);
            }

            return 0;
        }

        /// <summary>
        /// Each CateIdVers property names one category as "id;version", and a request may carry
        /// several. The reply gets one CateIdVersRegi property per region the core returns, plus
        /// the core's integrity value in Inte and Stat. The matching ConfigurationPropertySet array
        /// goes back through the out parameter.
        /// </summary>
        public void GetSetting(Workstation workstation, ref Dorsavan.AppEvents.Parameter @params, out ConfigurationPropertySet[] configurationPropertySet)
        {
            if (workstation == null)
            {
                throw new ArgumentNullException("workstation");
            }
            if (@params == null)
            {
                throw new ArgumentNullException("@params");
            }

            try
            {
                #region read params

                List<Property> properties = @params.PropertyCollection.FindAll(x => x.Name == "CateIdVers");
                // Malformed entries are dropped instead of failing the call: "5;12" becomes Id 5
                // and ServerVersion 12, but "5" or "5;12;1" make ParseCategoryVersion return null
                // and the Where removes them.
                List<CategoryVersionParameter> categoryIdVersion = properties.ConvertAll(x => ParseCategoryVersion(x.Value)).Where(x => x != null).ToList();

                // A missing Inte property makes Find return null and the .Value access throw, so
                // the call ends with Stat 1.
                string inte = @params.PropertyCollection.Find(x => x.Name == "Inte").Value;

                #endregion

                _lastActivityMonitor.HeartBeat(workstation.WorkstationCode);

                GetSettingResult result = _serviceCore.GetSettingInternal(categoryIdVersion);

                configurationPropertySet = result.ConfigurationPropertySet;

                // Region entries are added with SetParameter in multiple-value mode, so the reply
                // holds one entry per region.
                foreach (CategoryIdVersionRegion item in result.CategoryIdVersionRegion)
                {
                    SetParameter(@params, "CateIdVersRegi", item.ToString(), true);
                }

                // Single-value mode overwrites the Inte the client sent rather than adding a
                // second one.
                SetParameter(@params, "Inte", result.Integrity);
                SetParameter(@params, "Stat", "0");
            }
            catch (Exception ex)
            {
                configurationPropertySet = null;

                SetParameter(@params, "Stat", "1");
                SetParameter(@params, "ExcType", ex.ToString());

                WriteLog(ex);
                AppLogClient.QuickSendException(ex);
            }
        }

        #endregion

        #region static

        /// <summary>
        /// Tags every entry with the WcfServer source name and passes the arguments on to LogUtils
        /// unchanged.
        /// </summary>
        public static void WriteLog(params object[] objParams)
        {
            LogUtils.WriteLog("WcfServer", objParams);
        }

        #endregion

        #region private methods
        /// <summary>
        /// Byte values travel as Base64 text, since properties hold strings.
        /// </summary>
        private void SetParameter(Dorsavan.AppEvents.Parameter param, string propertyName, byte[] value)
        {
            SetParameter(param, propertyName, Convert.ToBase64String(value));
        }

        private void SetParameter(Dorsavan.AppEvents.Parameter param, string propertyName, string value)
        {
            SetParameter(param, propertyName, value, false);
        }

        /// <summary>
        /// Without enableMultipleValue, the first property with that name has its value replaced,
        /// or a new one is added if none exists. With it, a new property is always appended, so
        /// repeated names such as CateIdVersRegi accumulate.
        /// </summary>
        private void SetParameter(Dorsavan.AppEvents.Parameter param, string propertyName, string value, bool enableMultipleValue)
        {
            Property finded = param.PropertyCollection.Find(x => x.Name == propertyName);

            if (finded == null || enableMultipleValue)
            {
                param.PropertyCollection.Add(new Property(propertyName, value));
            }
            else
            {
                finded.Value = value;
            }
        }

        /// <summary>
        /// Both parts are kept as text and neither is checked to be numeric, so an entry with an
        /// empty part such as ";3" still passes.
        /// </summary>
        private CategoryVersionParameter ParseCategoryVersion(string row)
        {
            string[] items = row.Split(new char[] { ';' });

            if (items.Length != 2)
            {
                return null;
            }

            return new CategoryVersionParameter
            {
                Id = items[0],
                ServerVersion = items[1]
            };
        }

        /// <summary>
        /// Has no null check: an absent property throws NullReferenceException, which each caller
        /// catches and reports as Stat 1.
        /// </summary>
        private string ParseString(string propertyName, Dorsavan.AppEvents.Parameter @params)
        {
            return @params.PropertyCollection.Find(x => x.Name == propertyName).Value;
        }

        /// <summary>
        /// Missing and non-numeric values both throw ArgumentException naming the property, so Int1
        /// = "abc" and an absent Int1 fail the same way.
        /// </summary>
        private int ParseInt(string propertyName, Dorsavan.AppEvents.Parameter @params)
        {
            int intValue = 0;
            Property finded = @params.PropertyCollection.Find(x => x.Name == propertyName);
            if (finded == null || !int.TryParse(finded.Value, out intValue))
            {
                throw new ArgumentException(string.Format("Parse param '{0}' failed.", propertyName));
            }
            return intValue;
        }

        /// <summary>
        /// Accepts any text Guid.TryParse understands, with or without braces and hyphens.
        /// </summary>
        private Guid ParseGuid(string propertyName, Dorsavan.AppEvents.Parameter @params)
        {
            Guid guid = Guid.Empty;

            Property finded = @params.PropertyCollection.Find(x => x.Name == propertyName);
            if (finded == null || !Guid.TryParse(finded.Value, out guid))
            {
                throw new ArgumentException(string.Format("Parse param '{0}' failed.", propertyName));
            }
            return guid;
        }

        /// <summary>
        /// Uses the invariant culture so the accepted date format does not depend on the server's
        /// regional settings.
        /// </summary>
        private DateTime ParseDateTime(string propertyName, Dorsavan.AppEvents.Parameter @params)
        {
            DateTime time = DateTime.MinValue;

            Property finded = @params.PropertyCollection.Find(x => x.Name == propertyName);
            if (finded == null || !DateTime.TryParse(finded.Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
            {
                throw new ArgumentException(string.Format("Parse param '{0}' failed.", propertyName));
            }
            return time;
        }

        #endregion
    }

    /// <summary>
    /// Registers the host process as a Windows service that starts automatically and runs under the
    /// LocalSystem account.
    /// </summary>
    [RunInstaller(true)]
    public class ClientManagementWindowsServiceInstaller : Installer
    {
        public ClientManagementWindowsServiceInstaller()
        {
            using (ServiceProcessInstaller processInstaller = new ServiceProcessInstaller())
            using (ServiceInstaller serviceInstaller = new ServiceInstaller())
            {
                processInstaller.Account = ServiceAccount.LocalSystem;
                // LocalSystem needs no credentials, so user name and password are left null.
                processInstaller.Username = null;
                processInstaller.Password = null;

                serviceInstaller.DisplayName = "Dorsavan WcfServerWindowsService";
                serviceInstaller.StartType = ServiceStartMode.Automatic;
                // The service name is the key Windows uses to identify the service; here it equals
                // the display name.
                serviceInstaller.ServiceName = "Dorsavan WcfServerWindowsService";

                Installers.Add(processInstaller);
                Installers.Add(serviceInstaller);
            }
        }
    }

}

/*
 * Imports WaData statistics from XML files into the Wa database, but only while the cached licence
 * check passes. ImportWaDataFiles lists the *.xml files and imports each one in its own NHibernate
 * session and transaction. Every file is then moved to the backup folder, whether or not its
 * import succeeded. When at least one file was committed, the import time is stored in the
 * LastImportWa setting. ImportFileManager deserializes each file's events and keeps only those
 * with id 2000. It turns each WaData payload into workstation, time frame, user, pause, foreground
 * application, web browsing and chronology rows.
 */
using System;
using System.IO;
using System.Globalization;
using Dorsavan.FileSystem;
using Dorsavan.AppEvents;
using Dorsavan.WaDbProvider;
using Dorsavan.WaDbProvider.Entities;
using Dorsavan.Configuration.Provider;
using Dorsavan.DataManager;
using Dorsavan.AppLog;
using Dorsavan.Licence;

using Dorsavan.Constants;
using System.Data.SQLite;
using Dorsavan.Configuration;

namespace Dorsavan.Data2Db
{
    public class BackupManagerWa

    {
        private IFileSystemProvider _fileSystemProvider;
        private WaDbDataProvider _waDbProvider;
        private IConfigurationProvider _configurationProvider;
        
        /// <summary>
        /// All three dependencies are required; a null one throws ArgumentNullException at
        /// construction.
        /// </summary>
        public BackupManagerWa(IFileSystemProvider fileSystemProvider, WaDbDataProvider dataProvider, IConfigurationProvider configurationProvider)
        {
            if (fileSystemProvider == null) { throw new ArgumentNullException("fileSystemProvider"); }
            if (dataProvider == null) { throw new ArgumentNullException("dataProvider"); }
            if (configurationProvider == null) { throw new ArgumentNullException("configurationProvider"); }

            this._fileSystemProvider = fileSystemProvider;
            this._waDbProvider = dataProvider;
            this._configurationProvider = configurationProvider;
        }

        /// <summary>
        /// Writes to the local log under the source name "BackupManagerWa"; the import loop uses it
        /// for per-file failures.
        /// </summary>
        public static void WriteLog(params object[] objParams)
        { LogUtils.WriteLog("BackupManagerWa", objParams); }

        /// <summary>
        /// Returns silently, without touching any file, when the cached licence check fails.
        /// </summary>
        public void ImportWaData()
        {
            if (!LicenceChecker.IsValid())
            {
                return;
            }

            ImportWaDataFiles();
        }

        /// <summary>
        /// The import itself, past the licence check.
        /// </summary>
        internal void ImportWaDataFiles()
        {
            // Folders are read from local configuration on every call; only *.xml files in the
            // data folder, listed through the file system provider, are picked up.
            string waDataFolder = _configurationProvider.Local.ClientManagementService.WaDataPath.GetValue();
            string backupFolder = _configurationProvider.Local.Data2Db.WaDataBackupPath.GetValue();

            string[] filesInFolder = _fileSystemProvider.GetFiles(waDataFolder, "*.xml");
            bool anyFileImported = false;
            foreach (string file in filesInFolder)
            {
                // A failure is logged locally and sent to AppLogClient with the file and backup
                // folder names, and the loop goes on to the next file.
                try
                {
                    ImportWaDataFile(file, backupFolder);
                    // Reached only when ImportWaDataFile returned, so the flag counts committed
                    // imports only.
                    anyFileImported = true;
                }
                catch (Exception ex)
                {
                    WriteLog(ex);
                    AppLogClient.QuickSendException(ex, new AppEvents.Property("FileName", file), new AppEvents.Property("BackupFolder", backupFolder));
                }
                // This sits outside the try, so a file goes to backup whether its import succeeded
                // or failed, and it is not retried. A move that throws leaves the loop, and the
                // remaining files wait for the next run.
                MoveFileToBackup(file, backupFolder);
            }
            // LastImportWa is set to the local time in the invariant format yyyy-MM-dd
            // HH:mm:ss.fff, and only when at least one file was committed in this call.
            if (anyFileImported)
            {
                _configurationProvider.AppData.Data2Db.LastImportWa.SetValue(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// The move to backup is not part of this transaction. The session is bound before
        /// importing because GetDomainWorkingTypeId reaches it through GetCurrentSession. Any throw
        /// skips Commit, and the uncommitted transaction is rolled back on dispose.
        /// </summary>
        private void ImportWaDataFile(string fileName, string backupFolder)
        {
            using (var session = _waDbProvider.SessionFactory.OpenSession())
            using (var transaction = session.BeginTransaction())
            {
                NHibernate.Context.CurrentSessionContext.Bind(session);

                ImportFileToDatabase(fileName);

                transaction.Commit();

                NHibernate.Context.CurrentSessionContext.Unbind(_waDbProvider.SessionFactory);
            }
        }

        private void ImportFileToDatabase(string fileName)
        {
            ImportFileManager fileManager = new ImportFileManager(fileName, _waDbProvider, _fileSystemProvider);
            fileManager.Import();
        }

        private void MoveFileToBackup(string filePath, string backupFolder)
        {
            // C:\wa\s1.xml with backup folder D:\bak gives D:\bak\s1.xml as the candidate handed
            // to GetFirstFreeFilePath.
            string backupFileName = Path.Combine(backupFolder,Path.GetFileName(filePath));
            backupFileName = Constants.Utils.GetFirstFreeFilePath(backupFileName);
            this._fileSystemProvider.MoveFile(filePath, backupFileName);
        }

        #region inner class

        /// <summary>
        /// Reads one file and stores each WaData payload it holds; one instance serves one file,
        /// and it relies on the caller having bound an NHibernate current session.
        /// </summary>
        internal class ImportFileManager
        {
            /// <summary>
            /// Only events with this id carry a WaData payload; every other event in a file is
            /// skipped.
            /// </summary>
            private const int WaDataEventId = 2000;

            /// <summary>
            /// IdAction codes from the chronology list: the four user codes are stored as logging
            /// actions against the user time frame, and the two system codes as power actions
            /// against the workstation time frame.
            /// </summary>
            private const int ActionUserLogon = 1000;
            private const int ActionUserLogoff = 1001;
            private const int ActionUserLock = 1002;
            private const int ActionUserUnlock = 1003;
            private const int ActionSystemStart = 1903;
            private const int ActionSystemEnd = 1904;

            private const string LocalActionName = "TODO:NOT_YET";

            private string _fileName;
            private WaDbDataProvider _waDbProvider;
            private IFileSystemProvider _fileSystemProvider;
            
            public ImportFileManager(string fileName, WaDbDataProvider dataProvider, IFileSystemProvider fileSystemProvider)
            {
                if (fileName == null) { throw new ArgumentNullException("fileName"); }
                if (dataProvider == null) { throw new ArgumentNullException("dataProvider"); }
                if (fileSystemProvider == null) { throw new ArgumentNullException("fileSystemProvider"); }
                
                _fileName = fileName;
                _waDbProvider = dataProvider;
                _fileSystemProvider = fileSystemProvider;
            }

            public void Import()
            {
                string xmlContent = _fileSystemProvider.ReadAllText(_fileName);

                AppEventCollection collection = AppEvents.Utils.DeserializeAppEvents(xmlContent);
                // A file without events returns without writing anything.
                if (collection.Events.Count <= 0)
                {
                    return;
                }

                foreach (AppEvent appEvent in collection.Events)
                {
                    if (appEvent.Id != WaDataEventId)
                    {
                        continue;
                    }

                    // Deserialization is outside the try, so a malformed payload escapes
                    // unwrapped. The try only wraps ImportException and GenericADOException in a
                    // new ImportException that names the file, and any exception stops the rest of
                    // the file.
                    WaData waData = DataManager.Utils.DeserializeWaData(appEvent.XmlProperty.XmlElement);
                    try
                    {
                        SaveWaDataToDb(waData);
                    
                    }catch(ImportException ex)
                    {
                        throw new ImportException(string.Format("Import error of file {0}", this._fileName), ex);
                    }
                    catch (NHibernate.Exceptions.GenericADOException ex)
                    {
                        throw new ImportException(string.Format("Import error of file {0}", this._fileName), ex);
                    }

                }
            }

            /// <summary>
            /// Workstation, user and web domain rows are looked up and created when missing; time
            /// frames and name-keyed rows come from the provider's lookup calls. The user time
            /// frame is the anchor: pause, application, web and logging rows all use the Id it
            /// holds after Save.
            /// </summary>
            public void SaveWaDataToDb(WaData waData)
            {
                // The domain is used only when a new workstation has to be created; an existing
                // workstation keeps the domain already stored with it.
                WaDbDomain domain = _waDbProvider.DbDomain.GetItemByName(waData.WorkstationDomain);

                // Workstations are matched by the text form of WorkstationId, and that same text
                // is stored as WorkstationCode when a new row is created.
                WaDbWorkstation waWorkstation = _waDbProvider.DbWorkstation.FindByCode(waData.WorkstationId.ToString());
                if (waWorkstation == null)
                {
                    waWorkstation = new WaDbWorkstation()
                    {
                        Domain = domain,
                        Wsid = waData.WorkstationWsid,
                        Dsid = waData.WorkstationDsid,
                        Name = waData.WorkstationName,
                        Workgroup = waData.Workgroup,
                        WorkstationCode = waData.WorkstationId.ToString(),
                    };

                    _waDbProvider.DbWorkstation.Save(waWorkstation);
                }

                // Both ends are parsed with the invariant culture; text that does not parse throws
                // a FormatException, which Import's handlers do not wrap.
                DateTime timeFrom = DateTime.Parse(waData.DateTimeFrom, CultureInfo.InvariantCulture);
                DateTime timeTo = DateTime.Parse(waData.DateTimeTo, CultureInfo.InvariantCulture);
                WaDbTimeFrame waTimeFrame = _waDbProvider.DbTimeFrame.GetTimeFrame(timeFrom, timeTo);

                // Pairs the workstation with the time frame; this row's Id also keys the power
                // actions further down.
                WaDbWorkstationTimeFrame waWorkstationTimeFrm = _waDbProvider.DbWorkstationTimeFrame.GetByIDs(waWorkstation.Id, waTimeFrame.Id);

                WaDbUserDomain waUserDomain = _waDbProvider.DbUserDomain.GetItemByName(waData.UserDomain);



                // Users match on SID and name together, so a known SID under a different name
                // yields a second user row.
                WaDbUser waUser = _waDbProvider.DbUser.FindBySidAndName(waData.UserSid, waData.UserName);
                if (waUser == null)
                {
                    waUser = new WaDbUser()
                    {
                        Name = waData.UserName,
                        Sid = waData.UserSid,
                        UserDomainId = waUserDomain.Id
                    };

                    _waDbProvider.DbUser.Save(waUser);
                }

                WaDbUserTimeFrame waUserTimeFrm = new WaDbUserTimeFrame()
                {
                    UserId = waUser.Id,
                    WorkstationTimeFrameId = waWorkstationTimeFrm.Id
                };
                // Saving the user time frame serves as the duplicate check. A database error here
                // is taken to mean the record was already imported and becomes an ImportException,
                // which Import then wraps again with the file name.
                try
                {
                    _waDbProvider.DbUserTimeFrame.Save(waUserTimeFrm);
                }
                catch(NHibernate.Exceptions.GenericADOException ex)
                {
                    throw new ImportException("This user time frame is already in DB (set of statisctics was probably already imported).",ex);
                }
                // A pause is recorded only when Duration is positive; zero or negative writes
                // nothing.
                if (waData.Pause.Duration > 0)
                {
                    _waDbProvider.DbPause.GetItemByValues(waUserTimeFrm.Id, waData.Pause.Duration);
                }

                foreach (AppSummary summ in waData.ForegroundApplication)
                {
                    WaDbDriveName driveName = _waDbProvider.DbDriveName.GetItemByName(summ.ApplicationDriveName);
                    WaDbDirectory directory = _waDbProvider.DbDirectory.GetItemByName(summ.ApplicationDirectory);
                    WaDbApplication application = _waDbProvider.DbApplication.GetItemByName(summ.ApplicationName);
                    WaDbAppProductName productName = _waDbProvider.DbAppProductName.GetItemByName(summ.ProductName);
                    WaDbAppDescription description = _waDbProvider.DbAppDescription.GetItemByName(summ.Description);
                    WaDbAppCopyright copyright = _waDbProvider.DbAppCopyright.GetItemByName(summ.Copyright);

                    // Matched on the user time frame plus six name ids. A found row has its
                    // Duration replaced by the summary's value, not added to it; when none is
                    // found, nothing is saved for that summary.
                    WaDbForegroundApplication waForgrAp = _waDbProvider.DbForegroundApplication.GetByValues
                        (waUserTimeFrm.Id, driveName.Id, directory.Id, application.Id, productName.Id, description.Id, copyright.Id);

                    if (waForgrAp != null)
                    {
                        waForgrAp.Duration = summ.Duration;

                        _waDbProvider.DbForegroundApplication.Save(waForgrAp);
                    }

                }

                foreach (WebSummary summ in waData.WebBrowsing)
                {
                    WaDbBrowser browser = _waDbProvider.DbBrowser.GetItemByName(summ.BrowserId);
                    WaDbWebDomain webDomainDb = _waDbProvider.DbWebDomain.FindByName(summ.WebDomain);
                    // Only a web domain created in this call is categorised. It is saved first so
                    // FilterDomain has its Id, and domains already in the database keep whatever
                    // category links they had.
                    if (webDomainDb == null)
                    {
                        webDomainDb = new WaDbWebDomain
                        {
                            Name = summ.WebDomain
                        };
                        _waDbProvider.DbWebDomain.Save(webDomainDb);
                        FilterDomain(webDomainDb);

                    }
                    WaDbProtocol waProt = _waDbProvider.DbProtocol.GetItemByName(summ.WebProtocol);
                    WaDbLocation waLoc = _waDbProvider.DbLocation.GetItemByName(summ.WebLocation);
                    WaDbIpAddress ipAddrs = _waDbProvider.DbIpAddress.GetItemByName(summ.WebIpAddress);

                    WaDbWebBrowsing waWebBr = _waDbProvider.DbWebBrowsing.GetByValues(waUserTimeFrm.Id, browser.Id, webDomainDb.Id,
                                                                           waProt.Id, waLoc.Id, ipAddrs.Id);

                    // As with applications, a matched row takes the summary's Duration and an
                    // unmatched one is skipped.
                    if (waWebBr != null)
                    {
                        waWebBr.Duration = summ.Duration;

                        _waDbProvider.DbWebBrowsing.Save(waWebBr);
                    }
                }
                
                foreach (ChronologyData cd in waData.ComputerUserChronology)
                {
                    string logAction = string.Empty;
                    bool isLog = false, isPower = false;
                    // For example, IdAction 1002 sets logAction to "UserLock" and isLog. A code
                    // outside the six constants leaves both flags false, and the entry is ignored.
                    switch(cd.IdAction)
                    {
                        case ActionUserLock:
                            logAction = "UserLock";
                            isLog = true;
                            break;
                        case ActionUserUnlock:
                            logAction = "UserUnlock";
                            isLog = true;
                            break;
                        case ActionUserLogon:
                            logAction = "UserLogon";
                            isLog = true;
                            break;
                        case ActionUserLogoff:
                            logAction = "UserLogoff";
                            isLog = true;
                            break;
                        case ActionSystemStart:
                            logAction = "SystemStart";
                            isPower = true;
                            break;
                        case ActionSystemEnd:
                            logAction = "SystemEnd";
                            isPower = true;
                            break;
                    }
                    // Logging actions reference the user time frame and the entry's time; power
                    // actions below reference the workstation time frame instead.
                    if (isLog)
                    {
                        WaDbLoggingAction waLogAction = _waDbProvider.DbLoggingAction.GetItemByName(logAction);
                        WaDbRemote waRem = _waDbProvider.DbRemote.GetItemByName(LocalActionName);
                        _waDbProvider.DbUserLogging.GetItemByValues(waUserTimeFrm.Id,waLogAction.Id,waRem.Id, cd.Time);
                    }
                    if (isPower)
                    {
                        WaDbPowerAction waPowerAction = _waDbProvider.DbPowerAction.GetItemByName(logAction);
                        _waDbProvider.DbWorkstationAction.GetItemByValues(waWorkstationTimeFrm.Id, waPowerAction.Id, cd.Time);
                    }
                }
            }

            /// <summary>
            /// Looks up a default category for the domain name and, when one exists, saves a link
            /// between the web domain and that category; only the out value matters here.
            /// </summary>
            private void FilterDomain(WaDbWebDomain dbWebDomain)
            {
                long? webCategoryDomainId;
                GetDomainWorkingTypeId(dbWebDomain, out webCategoryDomainId);
                if (webCategoryDomainId.HasValue)
                {
                    _waDbProvider.DbWebDomainWebCategory.Save(new WaDbWebDomainWebCategoryDomain
                    {
                        WebCategoryDomainId = (int)webCategoryDomainId.Value,
                        WebDomainId = dbWebDomain.Id,
                    });
                }
            }

            /// <summary>
            /// Casts the current session's connection to SQLiteConnection, so it works only with a
            /// SQLite Wa database and a bound current session; otherwise GetCurrentSession or the
            /// cast throws.
            /// </summary>
            private long GetDomainWorkingTypeId(WaDbWebDomain dbWebDomain, out long? webCategoryDomainId)
            {
                SQLiteConnection cn = (SQLiteConnection)_waDbProvider.SessionFactory.GetCurrentSession().Connection;
                return Configuration.Utils.GetDefaultWorkingTypeForDomain(cn, dbWebDomain.Name, out webCategoryDomainId);
            }

        }

        #endregion inner class
    }
}

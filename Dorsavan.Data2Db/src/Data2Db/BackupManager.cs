/*
 * Imports app-event XML files from a configured folder into the AppDb database, one file at a
 * time, each in its own NHibernate session and transaction. ImportAppData lists the folder and
 * hands each file to ImportAppDataFile. ImportAppDataFile writes the file's rows through
 * ImportFileManager, moves the file into the backup folder, and only then commits. A failure on
 * one file is reported to AppLogClient and does not stop the others. ImportFileManager reads and
 * deserializes the file, finds or creates the workstation and event rows, and saves one
 * DbAppDataEvent per event.
 */
using System;
using System.IO;
using System.Globalization;
using Dorsavan.FileSystem;
using Dorsavan.AppEvents;
using Dorsavan.AppDbProvider;
using Dorsavan.AppDbProvider.Entities;
using Dorsavan.Configuration.Computer;
using Dorsavan.Configuration.Provider;
using Dorsavan.AppLog;

namespace Dorsavan.Data2Db
{
    public class BackupManager
    {
        private IFileSystemProvider _fileSystemProvider;
        private DataProvider _dataProvider;
        private IConfigurationProvider _configurationProvider;
        
        /// <summary>
        /// All three dependencies are required; a null one throws ArgumentNullException here rather
        /// than later during an import.
        /// </summary>
        public BackupManager(IFileSystemProvider fileSystemProvider, DataProvider dataProvider, IConfigurationProvider configurationProvider)
        {
            if (fileSystemProvider == null) { throw new ArgumentNullException("fileSystemProvider"); }
            if (dataProvider == null) { throw new ArgumentNullException("dataProvider"); }
            if (configurationProvider == null) { throw new ArgumentNullException("configurationProvider"); }

            this._fileSystemProvider = fileSystemProvider;
            _dataProvider = dataProvider;
            _configurationProvider = configurationProvider;
        }

        /// <summary>
        /// Both folder paths are read from local configuration on every call, so a changed setting
        /// takes effect on the next run. Directory.GetFiles takes every file in the folder, with no
        /// extension filter, and a missing folder throws out of this method before any file is
        /// tried.
        /// </summary>
        public void ImportAppData()
        {
            string appDataFolder = _configurationProvider.Local.ClientManagementService.AppDataPath.GetValue();

            string backupFolder = _configurationProvider.Local.Data2Db.AppDataBackupPath.GetValue();

            string[] filesInFolder = Directory.GetFiles(appDataFolder);
            foreach (string file in filesInFolder)
            {
                // Each file is handled in isolation: an exception is sent to AppLogClient with the
                // file and backup folder names and the loop continues. A file that failed before
                // its move is still in the data folder and is tried again on the next call.
                try
                {
                    ImportAppDataFile(file, backupFolder);
                }

                catch (Exception ex)
                {
                    AppLogClient.QuickSendException(ex, new AppEvents.Property("FileName", file), new AppEvents.Property("BackupFolder", backupFolder));
                }
            }
        }

        /// <summary>
        /// Rows are written, then the file is moved, then the transaction commits. If reading,
        /// saving or moving throws, Commit is skipped, and disposing the uncommitted transaction
        /// rolls the rows back.
        /// </summary>
        private void ImportAppDataFile(string fileName, string backupFolder)
        {
            using (var session = _dataProvider.SessionFactory.OpenSession())
            using (var transaction = session.BeginTransaction())
            {
                // Binds the session as the current session of the data provider's session factory
                // while the file is imported; it is unbound after the commit.
                NHibernate.Context.CurrentSessionContext.Bind(session);

                ImportFileToDatabase(fileName);

                MoveFileToBackup(fileName, backupFolder);

                transaction.Commit();

                NHibernate.Context.CurrentSessionContext.Unbind(_dataProvider.SessionFactory);
            }
        }

        private void ImportFileToDatabase(string fileName)
        {
            ImportFileManager fileManager = new ImportFileManager(fileName, _dataProvider, _fileSystemProvider);
            fileManager.Import();
        }

        /// <summary>
        /// Only the file name is kept, so C:\in\events1.xml with backup folder D:\bak moves to
        /// D:\bak\events1.xml; the source folder structure is not carried over.
        /// </summary>
        private void MoveFileToBackup(string fileName, string backupFolder)
        {
            string fileNameOnly = Path.GetFileName(fileName);
            string backupFileName = Path.Combine(backupFolder, fileNameOnly);
             
            _fileSystemProvider.MoveFile(fileName, backupFileName);
        }

        #region inner class

        /// <summary>
        /// Reads one file and writes its events as DbAppDataEvent rows, reusing or creating the
        /// workstation and event rows they point to; one instance serves one file.
        /// </summary>
        internal class ImportFileManager
        {
            private string _fileName;
            private DataProvider _dataProvider;
            private IFileSystemProvider _fileSystemProvider;
            
            public ImportFileManager(string fileName, DataProvider dataProvider, IFileSystemProvider fileSystemProvider)
            {
                if (fileName == null) { throw new ArgumentNullException("fileName"); }
                if (dataProvider == null) { throw new ArgumentNullException("dataProvider"); }
                if (fileSystemProvider == null) { throw new ArgumentNullException("fileSystemProvider"); }

                _fileName = fileName;
                _dataProvider = dataProvider;
                _fileSystemProvider = fileSystemProvider;
            }

            public void Import()
            {
                string xmlContent = _fileSystemProvider.ReadAllText(_fileName);

                AppEventCollection collection = Utils.DeserializeAppEvents(xmlContent);
                // A file with no events writes nothing, not even its workstation; otherwise the
                // workstation is resolved once and shared by every event in the file.
                if (collection.Events.Count > 0)
                {
                    Workstation workstation = collection.Workstation;

                    DbWorkstation workstationEntity = FindOrCreateWorkstationByCode(workstation);

                    foreach (AppEvent appEvent in collection.Events)
                    {
                        ProcessEvent(appEvent, workstationEntity);
                    }

                }
            }

            /// <summary>
            /// Each call adds a new DbAppDataEvent row carrying the file name and the event's Nr;
            /// nothing here checks whether that event was imported before.
            /// </summary>
            private void ProcessEvent(AppEvent appEvent, DbWorkstation workstationEntity)
            {
                DbEvent eventEntity = FindOrCreateEventById(appEvent.Id);

                // The timestamp comes from the event's Time property and is parsed with the
                // invariant culture; text that does not parse throws and fails the whole file.
                string dateTimeAsString = appEvent.PropertyCollection.Find(x => x.Name == "Time").Value;
                DateTime dateTime = DateTime.Parse(dateTimeAsString, CultureInfo.InvariantCulture);

                DbAppDataEvent dbAppDataEvent = new DbAppDataEvent()
                                                    {
                                                        Workstation = workstationEntity,
                                                        Event = eventEntity,
                                                        DateTime = dateTime,
                                                        XmlFileName = _fileName,
                                                        AppEventNr = appEvent.Nr,
                                                    };

                _dataProvider.AppDataEvents.Save(dbAppDataEvent);
            }

            private DbWorkstation FindOrCreateWorkstationByCode(Workstation workstation)
            {
                // The workstation description carries its code as text; AppDb keeps it as a Guid.
                Guid workstationCode = new Guid(workstation.WorkstationCode);
                DbWorkstation workstationEntity = _dataProvider.Workstations.FindByCode(workstationCode);

                if (workstationEntity == null)
                {
                    // A workstation first seen in an app-data file takes its identity fields from
                    // the file and placeholders elsewhere: empty strings, and SqlDateTime.MinValue
                    // (the earliest value a SQL Server datetime accepts) as the activity time.
                    workstationEntity = new DbWorkstation()
                    {
                        WorkstationCode = workstationCode,
                        Name = workstation.WorkstationName,
                        WSid = workstation.Wsid,
                        DSid = workstation.Dsid,
                        Workgroup = workstation.WorkgroupName,
                        ActivityDateTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value,
                        ClientVersion = "",
                        DomainName = "",
                        LastLoggedFullUserName = "",
                        LastLoggedUserSid = "",
                    };

                    _dataProvider.Workstations.Save(workstationEntity);
                }

                return workstationEntity;
            }

            /// <summary>
            /// Looks the event up by its numeric id and, when it is unknown, saves a placeholder
            /// with empty category, description and type so that the DbAppDataEvent can reference
            /// it.
            /// </summary>
            private DbEvent FindOrCreateEventById(int appEventId)
            {
                DbEvent eventEntity = _dataProvider.Events.FindById(appEventId);
                if (eventEntity == null)
                {
                    eventEntity = new DbEvent(appEventId) { Category = "", Description = "", Type = ""};
                    _dataProvider.Events.Save(eventEntity);
                }

                return eventEntity;
            }
        }

        #endregion inner class



    }
}

namespace Dorsavan.LogServerDatabase
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Xml.Serialization;
    using Dorsavan.AppEvents;
    using Dorsavan.ClientManagementService;
    using Dorsavan.Constants;
    using Dorsavan.FileSystem;

    /// <summary>
    /// Reads the LogServer's index and collection files even when a segment was left unfinished
    /// (no closing tag) or damaged: unreadable events are skipped, and an unreadable index is
    /// rebuilt from its collection, chained to the index before it.
    /// </summary>
    public class LogRepair
    {
        private IFileSystemProvider _fileSystemProvider;

        private ILogger _log;

        public LogRepair(IFileSystemProvider fileSystemProvider, ILogger logger)
        {
            _fileSystemProvider = fileSystemProvider;
            _log = logger;
        }

        /// <summary>
        /// The index, or null when it cannot be read.
        /// </summary>
        public AppEventCollectionIndex DeserializeRepairedIndexFile(string indexFile)
        {
            return DeserializeRepairedIndexFile(indexFile, null);
        }

        /// <summary>
        /// The index; one that cannot be read is rebuilt chained to previous. Null when that fails
        /// or no previous is given.
        /// </summary>
        public AppEventCollectionIndex DeserializeRepairedIndexFile(string indexFile, AppEventCollectionIndex previous)
        {
            try
            {
                return AppEvents.Utils.DeserializeAppEventCollectionIndex(_fileSystemProvider.ReadAllText(indexFile));
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            if (previous == null || !Repair(indexFile, previous))
            {
                return null;
            }
            try
            {
                return AppEvents.Utils.DeserializeAppEventCollectionIndex(_fileSystemProvider.ReadAllText(indexFile));
            }
            catch (Exception ex)
            {
                LogException(ex);
                return null;
            }
        }

        /// <summary>
        /// The collection; from a damaged or unfinished file only the readable events. Null when
        /// the file is missing.
        /// </summary>
        public AppEventCollection DeserializeRepairedCollectionFile(string dataFile, string indexFile, AppEventCollectionIndex previous)
        {
            if (!_fileSystemProvider.ExistsFile(dataFile))
            {
                return null;
            }
            try
            {
                return AppEvents.Utils.DeserializeAppEvents(_fileSystemProvider.ReadAllText(dataFile));
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return new AppEventCollection { Events = GetUndamagedObjects<AppEvent>(dataFile) };
        }

        /// <summary>
        /// Rewrites the index file from the readable events of its collection ("x.N.index.xml"
        /// belongs to "x.N.xml"), with its integrity chained to previous.
        /// </summary>
        public bool Repair(string indexFile, AppEventCollectionIndex previous)
        {
            try
            {
                string dataFile = Path.Combine(Path.GetDirectoryName(indexFile), Path.GetFileName(indexFile).Replace(".index", string.Empty));
                var index = new AppEventCollectionIndex
                {
                    Nr = IndexInfo.Parse(indexFile).Nr,
                    CollectionFileName = Path.GetFileName(dataFile)
                };
                foreach (AppEvent appEvent in GetUndamagedObjects<AppEvent>(dataFile))
                {
                    index.AddEvent(appEvent);
                }
                Integrity.SetIndexIntegrity(indexFile, index, previous.DataIntegrity);
                _fileSystemProvider.CreateTextFile(indexFile, AppEvents.Utils.SerializeAppEventCollectionIndex(index));
                return true;
            }
            catch (Exception ex)
            {
                LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// The elements of type T (by its XmlRoot name, e.g. "EC") in the file that can still be
        /// read; a missing file gives an empty list.
        /// </summary>
        public List<T> GetUndamagedObjects<T>(string collectionFile)
        {
            var results = new List<T>();
            if (!_fileSystemProvider.ExistsFile(collectionFile))
            {
                return results;
            }
            var root = typeof(T).GetCustomAttribute<XmlRootAttribute>();
            string name = root != null ? root.ElementName : typeof(T).Name;
            var serializer = new XmlSerializer(typeof(T));
            string text = _fileSystemProvider.ReadAllText(collectionFile);
            foreach (Match match in Regex.Matches(text, string.Format(@"<{0}[\s>].*?</{0}>", name), RegexOptions.Singleline))
            {
                try
                {
                    using (var reader = new StringReader(match.Value))
                    {
                        results.Add((T)serializer.Deserialize(reader));
                    }
                }
                catch (Exception ex)
                {
                    LogException(ex);
                }
            }
            return results;
        }

        private void LogException(Exception ex)
        {
            Dorsavan.Constants.LogUtils.WriteLog(GetType().Name, ex);
            if (_log != null)
            {
                _log.LogException(ex);
            }
        }
    }
}

/*
 * Reads and prunes one region's event store: a directory tree of index files, each naming a data
 * file in its own directory. Index files are listed and sorted oldest first, then walked in order
 * with each one repaired against its predecessor; the chain starts from the deleted point (Nr,
 * last event number, DataIntegrity) stored in the application data configuration for this region.
 * GetEventList and CheckFilesIntegrity read along this chain, while DeleteOldCollections,
 * GetFirstFile and DeleteFirstFile remove files from its oldest end and move the stored deleted
 * point forward, so later walks still start from a valid predecessor.
 */
namespace Dorsavan.LogServerDatabase
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Dorsavan.AppEvents;
    using Dorsavan.ClientManagementService;
    using Dorsavan.Configuration.Provider;
    using Dorsavan.Constants;
    using Dorsavan.FileSystem;
    using Dorsavan.Licence;
    using Config = Dorsavan.Configuration.Provider.AppData_LogServerDatabase_Region;

    using Dorsavan.Utils;

    public class LogServerDbRegion
    {
        /// <summary>
        /// Returns an empty list when the directory is missing; otherwise it searches all
        /// subdirectories for names matching *.index.&lt;ext&gt;, parses each path into an
        /// IndexInfo and sorts by date, then by Nr.
        /// </summary>
        public static List<IndexInfoEx> GetSortedListOfAllIndexFiles(IFileSystemProvider fs, string path, string ext)
        {
            if (!fs.ExistsDirectory(path))
            {
                return new List<IndexInfoEx>();
            }
            var files = fs.GetFiles(path, string.Format("*.index.{0}", ext), SearchOption.AllDirectories);

            var list = files
                .Select(x => new IndexInfoEx(x, IndexInfo.Parse(x)))
                .ToList();
            list.Sort(new IndexInfoComparer());
            return list;
        }

        public static List<IndexInfoEx> GetSortedListOfAllIndexFiles(IFileSystemProvider fs, string path)
        {
            return GetSortedListOfAllIndexFiles(fs, path, "xml");
        }

        public string RootDirectory { get; set; }

        public int RegionId { get; set; }

        public string FilePrefix { get; set; }

        private IFileSystemProvider _fileSystemProvider;

        private IConfigurationProvider _configurationProvider;

        private ILogger _log;

        private LogRepair _repairer;

        public IFileSystemProvider FileSystemProvider
        {
            get
            {
                return _fileSystemProvider;
            }
        }

        public LogServerDbRegion(string rootPath, int regionId, string filePrefix, IFileSystemProvider fileSystemProvider, IConfigurationProvider configurationProvider, ILogger logger)
        {
            if (rootPath == null)
            {
                throw new ArgumentNullException("rootPath");
            }

            if (filePrefix == null)
            {
                throw new ArgumentNullException("filePrefix");
            }

            this.RootDirectory = rootPath;
            this.RegionId = regionId;
            this.FilePrefix = filePrefix;

            _fileSystemProvider = fileSystemProvider;
            _configurationProvider = configurationProvider;
            _log = logger;
            _repairer = new LogRepair(_fileSystemProvider, _log);
        }

        /// <summary>
        /// Gets the event list of a time interval
        /// </summary>
        /// <param name="from">from</param>
        /// <param name="to">to (inclusive)</param>
        /// <returns>a list of AppEvents</returns>
        public List<AppEvent> GetEventList(DateTime from, DateTime to)
        {
            WriteLog("GetEventList() start ", from.ToLogFormat(), to.ToLogFormat());

            var results = new List<AppEvent>();

            var regionConfig = _configurationProvider.AppData.LogServerDatabase[RegionId];

            // The stored deleted point seeds the chain as the predecessor of the oldest remaining
            // index file.
            AppEventCollectionIndex lastIndex = null;
            AppEventCollectionIndex index = new AppEventCollectionIndex()
            {
                Nr = regionConfig.DeletedNr.GetValue(),
                CollectionLastEventNr = regionConfig.DeletedClen.GetValue(),
                DataIntegrity = regionConfig.DeletedDi.GetValue(),
            };

            var list = GetIndexes();
            foreach (var item in list)
            {
                var indexFileName = item.IndexFileName;

                WriteLog("GetEventList() index file", indexFileName);

                // Each file is repaired against the previous result; after a file that fails to
                // load, index is null, so the next file gets a null predecessor.
                lastIndex = index;
                index = _repairer.DeserializeRepairedIndexFile(indexFileName, lastIndex);
                if (index == null)
                {
                    continue;
                }

                WriteLog("GetEventList() collection", index.CollectionEventCount, index.CollectionStartTime.ToLogFormat(), index.CollectionEndTime.ToLogFormat());

                // Files are sorted oldest first, so the walk stops at the first non-empty
                // collection that starts more than an hour after to; a start within that hour is
                // skipped but does not stop the walk. For to at 12:00, a start of 12:30 is skipped
                // and a start of 13:30 ends the loop.
                if (index.CollectionEventCount > 0 && to.AddHours(1) < index.CollectionStartTime)
                {
                    break;
                }

                // Empty collections are passed over without the time checks, but they still become
                // the predecessor of the next file.
                if (index.CollectionEventCount == 0)
                {
                    continue;
                }

                if (from > index.CollectionEndTime)
                {
                    continue;
                }

                if (index.CollectionStartTime > to)
                {
                    continue;
                }

                // The data file name stored in the index is relative to the index file's
                // directory.
                var dataFileName = Path.Combine(Path.GetDirectoryName(indexFileName), index.CollectionFileName);

                WriteLog("GetEventList() log file", dataFileName);

                var collection = _repairer.DeserializeRepairedCollectionFile(dataFileName, indexFileName, lastIndex);
                if (collection == null)
                {
                    continue;
                }

                foreach (var appEvent in collection.Events)
                {
                    var eventTime = appEvent.GetTime();
                    // Events without a usable time are dropped; both ends of the range are
                    // inclusive.
                    if (eventTime == DateTime.MinValue)
                    {
                        continue;
                    }

                    if (from > eventTime)
                    {
                        continue;
                    }

                    if (eventTime > to)
                    {
                        continue;
                    }

                    results.Add(appEvent);
                }

                WriteLog("GetEventList() result count", results.Count);
            }

            return results;
        }

        /// <summary>
        /// Removes, from the oldest end, every collection that ends before to, stopping at the
        /// first one that ends at or after it, so only a leading run is deleted even if later files
        /// end earlier.
        /// </summary>
        public void  DeleteOldCollections(DateTime to)
        {
            var regionConfig = _configurationProvider.AppData.LogServerDatabase[RegionId];
            AppEventCollectionIndex lastIndex = null;
            AppEventCollectionIndex index = new AppEventCollectionIndex()
            {
                Nr = regionConfig.DeletedNr.GetValue(),
                CollectionLastEventNr = regionConfig.DeletedClen.GetValue(),
                DataIntegrity = regionConfig.DeletedDi.GetValue(),
            };

            var list = GetIndexes();
            if (list.Count == 0)
            {
                return;
            }

            var listToRemove = new List<AppEventCollectionIndexEx>();
            foreach (var item in list)
            {
                var indexFileName = item.IndexFileName;

                WriteLog("DeleteOldCollections() index file", indexFileName);

                lastIndex = index;
                index = _repairer.DeserializeRepairedIndexFile(indexFileName, lastIndex);
                // An unreadable index file is skipped and kept on disk, and the next file is
                // repaired with a null predecessor.
                if (index == null)
                {
                    continue;
                }

                if (index.CollectionEndTime >= to)
                {
                    break;
                }

                listToRemove.Add(new AppEventCollectionIndexEx(item.IndexFileName, index));
            }

            if (listToRemove.Count == 0)
            {
                return;
            }

            // Stored before deletion, so later walks seed their chain with the newest removed
            // collection as the predecessor of the first remaining file.
            var lastItem = listToRemove.Last();
            // incrementally save last element for next round
            regionConfig.DeletedNr.SetValue(lastItem.Index.Nr);
            regionConfig.DeletedClen.SetValue(lastItem.Index.CollectionLastEventNr);
            regionConfig.DeletedDi.SetValue(lastItem.Index.DataIntegrity);

            // remove all items in list
            var directories = new HashSet<string>();
            // Each data file is deleted before its index file, and the directories are collected
            // so each is checked once after all files are gone.
            foreach (var item in listToRemove)
            {
                _fileSystemProvider.DeleteFile(
                    Path.Combine(Path.GetDirectoryName(item.IndexFileName), item.Index.CollectionFileName));
                _fileSystemProvider.DeleteFile(item.IndexFileName);

                var directory = Path.GetDirectoryName(item.IndexFileName);
                directories.Add(directory);
            }

            // delete all empty directories
            foreach (var directory in directories)
            {
                // A directory is removed only when nothing at all is left in it, including files
                // of other collections or subdirectories.
                var entries = Directory.EnumerateFileSystemEntries(directory);
                if (!entries.Any())
                {
                    _fileSystemProvider.DeleteDirectory(directory);
                }
            }
        }

        /// <summary>
        /// Returns true when there are no index files or every checked collection passes, and false
        /// at the first failure. Index files are read here without repair.
        /// </summary>
        public bool CheckFilesIntegrity(DateTime from, DateTime to)
        {
            var timeInterval = new Interval<DateTime>(from, to);
            var list = GetIndexes();
            if (list.Count == 0)
            {
                return true;
            }

            // The starting DataIntegrity is the deleted point of this region, the predecessor of
            // the oldest file. After each file it is replaced by that file's own value, so each
            // file is checked against its predecessor.
            var lastDbNr = _configurationProvider.AppData.LogServerDatabase[RegionId].DeletedNr.GetValue();
            var lastDbClen = _configurationProvider.AppData.LogServerDatabase[RegionId].DeletedClen.GetValue();
            var lastDbDi = _configurationProvider.AppData.LogServerDatabase[RegionId].DeletedDi.GetValue();

            foreach (var item in list)
            {
                var index = AppEvents.Utils.DeserializeAppEventCollectionIndexFromFile(item.IndexFileName);
                var collectionInterval = new Interval<DateTime>(index.CollectionStartTime, index.CollectionEndTime);

                if (index.CollectionEventCount > 0 && to.AddHours(1) < index.CollectionStartTime)
                {
                    break;
                }

                // Only collections whose interval timeInterval.ContainsWhole accepts are checked;
                // the others still pass their DataIntegrity on as the predecessor.
                if (timeInterval.ContainsWhole(collectionInterval))
                {
                    var isIntact = Integrity.CheckIndexIntegrity(item.IndexFileName, index, lastDbDi);
                    if (!isIntact)
                    {
                        return false;
                    }
                }

                lastDbNr = index.Nr;
                lastDbClen = index.CollectionLastEventNr;
                lastDbDi = index.DataIntegrity;
            }

            return true;
        }

        /// <summary>
        /// Returns the oldest readable index with its path, or null when none is left. Each oldest
        /// file whose repair fails is removed through DeleteFirstFile, which for an unreadable
        /// index deletes only the index file, and is then dropped from the local list before the
        /// next try.
        /// </summary>
        public AppEventCollectionIndexEx GetFirstFile()
        {
            AppEventCollectionIndex index = null;
            var list = GetIndexes();
            IndexInfoEx indexInfoEx = null;
            while (index == null)
            {
                if (list.Count == 0)
                {
                    return null;
                }

                indexInfoEx = list.First();
                index = _repairer.DeserializeRepairedIndexFile(indexInfoEx.IndexFileName);
                if (index == null)
                {
                    DeleteFirstFile();
                    list.Remove(indexInfoEx);
                }
            }

            return new AppEventCollectionIndexEx(indexInfoEx.IndexFileName, index);
        }

        /// <summary>
        /// Deletes the oldest collection and returns the deleted data file path; if its index
        /// cannot be read, only the index file is deleted and that path is returned; with no files
        /// it returns null.
        /// </summary>
        public string DeleteFirstFile()
        {
            var list = GetIndexes();
            if (list.Count == 0)
            {
                return null;
            }

            var indexInfoEx = list.First();
            var index = _repairer.DeserializeRepairedIndexFile(indexInfoEx.IndexFileName);
            if (index == null)
            {
                _fileSystemProvider.DeleteFile(indexInfoEx.IndexFileName);
                return indexInfoEx.IndexFileName;
            }

            // Saved before the files are removed, so the chain seed already points past this
            // collection.
            var regionConfig = _configurationProvider.AppData.LogServerDatabase[RegionId];
            // incrementally save last element for next round
            regionConfig.DeletedNr.SetValue(index.Nr);
            regionConfig.DeletedClen.SetValue(index.CollectionLastEventNr);
            regionConfig.DeletedDi.SetValue(index.DataIntegrity);

            var directory = Path.GetDirectoryName(indexInfoEx.IndexFileName);
            var dataFileName = Path.Combine(directory, index.CollectionFileName);

            _fileSystemProvider.DeleteFile(dataFileName);
            _fileSystemProvider.DeleteFile(indexInfoEx.IndexFileName);

            // The directory is removed only if it is now empty.
            var entries = Directory.EnumerateFileSystemEntries(directory);
            if (!entries.Any())
            {
                _fileSystemProvider.DeleteDirectory(directory);
            }

            return dataFileName;
        }

        /// <summary>
        /// Index files always use the xml extension here.
        /// </summary>
        public List<IndexInfoEx> GetIndexes()
        {
            return GetSortedListOfAllIndexFiles(_fileSystemProvider, RootDirectory);
        }

        /// <summary>
        /// Writes through the shared log utility, tagged with this type's name.
        /// </summary>
        public void WriteLog(params object[] objParams)
        {
            Dorsavan.Constants.LogUtils.WriteLog(GetType().Name, objParams);
        }
    }
}

/*
 * Holds one shared database object that maps an event type and message id to a region number and
 * builds region accessors for it. The static ConfigurationProvider, FileSystemProvider and Logger
 * properties read and write fields of that shared instance, and the configuration provider must be
 * set before Regions or CreateDbRegion is used, since both read it. Regions are parsed once from
 * the local configuration and cached; GetRegionId searches them, and CreateDbRegion turns the
 * chosen number into a directory and file prefix. The lock is reentrant, so CreateDbRegion can
 * call GetRegionId and Regions while already holding it.
 */
namespace Dorsavan.LogServerDatabase
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Dorsavan.Configuration.Provider;
    using Dorsavan.Constants;
    using Dorsavan.FileSystem;

    public class LogServerDb
    {
        public static IConfigurationProvider ConfigurationProvider
        {
            get
            {
                return LogServerDb.Instance._configurationProvider;
            }

            set
            {
                LogServerDb.Instance._configurationProvider = value;
            }
        }

        public static IFileSystemProvider FileSystemProvider
        {
            get
            {
                return LogServerDb.Instance._fileSystemProvider;
            }

            set
            {
                LogServerDb.Instance._fileSystemProvider = value;
            }
        }

        public static ILogger Logger
        {
            get
            {
                return LogServerDb.Instance._log;
            }

            set
            {
                LogServerDb.Instance._log = value;
            }
        }

        /// <summary>
        /// Region number used when no configured region matches; CreateDbRegion maps it to a fixed
        /// AppInfo\All subdirectory instead of reading per-region settings.
        /// </summary>
        public const int DEFAULT_REGION_ID = 0;

        private static LogServerDb _instance;

        private List<Region> _regions;

        private IConfigurationProvider _configurationProvider;

        private IFileSystemProvider _fileSystemProvider;

        private ILogger _log;

        private object _lock = new object();

        private LogServerDb()
        {
        }

        public static LogServerDb Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LogServerDb();
                }

                return _instance;
            }
        }

        public List<Region> Regions
        {
            get
            {
                lock (_lock)
                {
                    // Parsed once: each configured text goes through AddRegion, which drops
                    // entries that fail to parse, so the list may be shorter than the
                    // configuration.
                    if (_regions == null)
                    {
                        var regionTexts = _configurationProvider.Local.LogServerDatabase.DbRegions.GetValue();
                        _regions = new List<Region>();
                        foreach (var regionText in regionTexts)
                        {
                            AddRegion(regionText);
                        }
                    }

                    return _regions;
                }
            }
        }

        public List<Region> GetAllRegions()
        {
            // Copies the cached list so that appending the default region, which has no message
            // ids, never changes Regions itself.
            var results = new List<Region>(this.Regions);
            var defaultRegion = new Region(DEFAULT_REGION_ID, AppEventType.None, new IItem[] { });
            results.Add(defaultRegion);
            return results;
        }

        public int GetRegionId(AppEventType messageType, int messageId)
        {
            lock (_lock)
            {
                // iterate over all regions
                var region = Regions.Find(x => x.MessageType == messageType && x.MessageIds.Contains(messageId));
                if (region != null)
                {
                    return region.RowNumber;
                }

                // Exact id matches win over wildcards: with regions 1;2;10,11 and 2;2;*, type
                // value 2 with id 11 gives 1, with id 99 gives 2, and type value 3 gives
                // DEFAULT_REGION_ID. Among several matches the first in list order is taken.
                var asteriskRegion = Regions.Find(x => x.MessageType == messageType && x.MessageIds.ContainsAsterisk());
                if (asteriskRegion != null)
                {
                    return asteriskRegion.RowNumber;
                }

                return DEFAULT_REGION_ID;
            }
        }

        public LogServerDbRegion CreateDbRegion(AppEventType messageType, int messageId)
        {
            lock (_lock)
            {
                var regionId = GetRegionId(messageType, messageId);
                return CreateDbRegion(regionId);
            }
        }

        public LogServerDbRegion CreateDbRegion(Region region)
        {
            return CreateDbRegion(region.RowNumber);
        }

        public LogServerDbRegion CreateDbRegion(int regionId)
        {
            lock (_lock)
            {
                var rootPath = _configurationProvider.Local.LogServerDatabase.RootPath.GetValue();

                var subDir = string.Empty;
                var filePrefix = string.Empty;
                // The default region uses a fixed path and prefix; any other number must have its
                // own SubDir and FilePrefix entry in the local configuration, looked up by that
                // number.
                if (regionId == DEFAULT_REGION_ID)
                {
                    subDir = Path.Combine(rootPath, @"AppInfo\All\");
                    filePrefix = "appInfo.all";
                }
                else
                {
                    subDir = Path.Combine(rootPath, _configurationProvider.Local.LogServerDatabase[regionId].SubDir.GetValue());
                    filePrefix = _configurationProvider.Local.LogServerDatabase[regionId].FilePrefix.GetValue();
                }

                return new LogServerDbRegion(subDir, regionId, filePrefix, _fileSystemProvider, _configurationProvider, _log);
            }
        }

        /// <summary>
        /// Logs and swallows parse failures so that one bad entry does not stop the rest from
        /// loading.
        /// </summary>
        private void AddRegion(string regionText)
        {
            try
            {
                var region = Region.CreateRegion(regionText);
                _regions.Add(region);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        /// <summary>
        /// Does nothing when no Logger has been set.
        /// </summary>
        private void LogException(Exception ex)
        {
            if (Logger != null)
            {
                Logger.LogException(ex);
            }
        }
    }

}

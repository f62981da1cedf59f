/*
 * Exposes log server database settings as configuration items that are created on first access and
 * then reused. A root path defaults to a log folder under the install location, and a list item
 * holds region entries. The indexer returns one cached region object per id. Each region builds
 * its own item keys by putting the region id in braces.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Dorsavan.Configuration.Provider
{
    public class Local_LogServerDatabase {

        private IConfigurationProvider _configuration;

        /// <summary>
        /// Holds one region object per id, so repeated indexer calls reuse the same region and its
        /// already created items.
        /// </summary>
        private Dictionary<int, Local_LogServerDatabase_Region> _cache = new Dictionary<int, Local_LogServerDatabase_Region>();

        private StringItem _rootPath;
        private StringListItem _dbRegion;

        public Local_LogServerDatabase(IConfigurationProvider configuration) {
            _configuration = configuration;
        }

        public StringItem RootPath {
            get {
                if (_rootPath == null) {
                    string installLocation = _configuration.Local.Setup.InstallLocation.GetValue();
                    // The trailing backslash keeps the default a directory path, e.g. an install
                    // location of C:\App gives C:\App\log\.
                    string defaultRootPath = Path.Combine(installLocation, @"log\");
                    _rootPath = new StringItem(_configuration, "local.logServerDatabase.rootPath", defaultRootPath);
                }
                return _rootPath;
            }
        }

        public StringListItem DbRegions {
            get {
                if (_dbRegion == null) {
                    // The key ends in '#' and the default is an empty array, so there are no
                    // regions unless configured.
                    _dbRegion = new StringListItem(_configuration, "local.logServerDatabase.dbRegion#", new string[0]);
                }
                return _dbRegion;
            }

        }

        public Local_LogServerDatabase_Region this[int regionId] {
            get {
                Local_LogServerDatabase_Region region;
                // The first lookup of an id creates and stores a region, and later lookups return
                // that stored instance.
                if (_cache.ContainsKey(regionId)) {
                    region = _cache[regionId];
                } else {
                    region = new Local_LogServerDatabase_Region(_configuration, regionId);
                    _cache.Add(regionId, region);
                }
                return region;
            }
        }
    }

    public class Local_LogServerDatabase_Region {
        private IConfigurationProvider _configuration;
        private int _regionId;

        private StringItem _filePrefix;
        private StringItem _subDir;
        private Int32Item _maxEventCount;

        public Local_LogServerDatabase_Region(IConfigurationProvider configuration, int regionId) {
            _configuration = configuration;
            _regionId = regionId;
        }

        public StringItem FilePrefix {
            get {
                if (_filePrefix == null) {
                    // The doubled braces in the format emit literal braces, so region 3 gives the
                    // key local.logServerDatabase.{3}.filePrefix.
                    _filePrefix = new StringItem(_configuration, String.Format("local.logServerDatabase.{{{0}}}.filePrefix", _regionId), "unknown");
                }
                return _filePrefix;

            }
        }

        public StringItem SubDir {
            get {
                if (_subDir == null) {
                    _subDir = new StringItem(_configuration, String.Format("local.logServerDatabase.{{{0}}}.subDir", _regionId), "unknown");
                }
                return _subDir;
            }

        }

        public Int32Item MaxEventCount {
            get {
                if (_maxEventCount == null) {
                    // Uses the same braced region key pattern, with 100 passed as the default
                    // value.
                    _maxEventCount = new Int32Item(_configuration, String.Format("local.logServerDatabase.{{{0}}}.maxEventCount", _regionId), 100);
                }
                return _maxEventCount;
            }
        }
    }
}

using System;
using System.Collections.Generic;

namespace Dorsavan.Configuration.Provider
{
    /// <summary>
    /// Run-time state of the log database's regions: the number, collection end and data integrity of the last deleted segment, one region object per region id, created on first request.
    /// </summary>
    public class AppData_LogServerDatabase
    {
        private IConfigurationProvider _configuration;

        private Dictionary<int, AppData_LogServerDatabase_Region> _cache = new Dictionary<int, AppData_LogServerDatabase_Region>();

        public AppData_LogServerDatabase(IConfigurationProvider configuration)
        {
            _configuration = configuration;
        }

        public AppData_LogServerDatabase_Region this[int regionId]
        {
            get
            {
                AppData_LogServerDatabase_Region region;
                if (!_cache.TryGetValue(regionId, out region))
                {
                    region = new AppData_LogServerDatabase_Region(_configuration, regionId);
                    _cache.Add(regionId, region);
                }
                return region;
            }
        }
    }

    /// <summary>
    /// State of one region; keys embed the region id in braces, e.g. "appData.logServerDatabase.{3}.deletedNr".
    /// </summary>
    public class AppData_LogServerDatabase_Region
    {
        private IConfigurationProvider _configuration;
        private int _regionId;

        private Int32Item _deletedNr;
        private Int32Item _deletedClen;
        private ByteArrayItem _deletedDi;

        public AppData_LogServerDatabase_Region(IConfigurationProvider configuration, int regionId)
        {
            _configuration = configuration;
            _regionId = regionId;
        }

        public Int32Item DeletedNr
        {
            get { return _deletedNr ?? (_deletedNr = new Int32Item(_configuration, String.Format("appData.logServerDatabase.{{{0}}}.deletedNr", _regionId), 0)); }
        }

        public Int32Item DeletedClen
        {
            get { return _deletedClen ?? (_deletedClen = new Int32Item(_configuration, String.Format("appData.logServerDatabase.{{{0}}}.deletedClen", _regionId), 0)); }
        }

        public ByteArrayItem DeletedDi
        {
            get { return _deletedDi ?? (_deletedDi = new ByteArrayItem(_configuration, String.Format("appData.logServerDatabase.{{{0}}}.deletedDi", _regionId), new byte[0])); }
        }
    }
}

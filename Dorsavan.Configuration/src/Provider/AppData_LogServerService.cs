using System;
using System.Collections.Generic;

namespace Dorsavan.Configuration.Provider
{
    /// <summary>
    /// Run-time state of the log server's regions: the last event number, collection end and data integrity written, one region object per region id, created on first request.
    /// </summary>
    public class AppData_LogServerService
    {
        private IConfigurationProvider _configuration;

        private Dictionary<int, AppData_LogServerService_Region> _cache = new Dictionary<int, AppData_LogServerService_Region>();

        public AppData_LogServerService(IConfigurationProvider configuration)
        {
            _configuration = configuration;
        }

        public AppData_LogServerService_Region this[int regionId]
        {
            get
            {
                AppData_LogServerService_Region region;
                if (!_cache.TryGetValue(regionId, out region))
                {
                    region = new AppData_LogServerService_Region(_configuration, regionId);
                    _cache.Add(regionId, region);
                }
                return region;
            }
        }
    }

    /// <summary>
    /// State of one region; keys embed the region id in braces, e.g. "appData.logServerService.{3}.lastNr".
    /// </summary>
    public class AppData_LogServerService_Region
    {
        private IConfigurationProvider _configuration;
        private int _regionId;

        private Int32Item _lastNr;
        private Int32Item _lastClen;
        private ByteArrayItem _lastDi;

        public AppData_LogServerService_Region(IConfigurationProvider configuration, int regionId)
        {
            _configuration = configuration;
            _regionId = regionId;
        }

        public Int32Item LastNr
        {
            get { return _lastNr ?? (_lastNr = new Int32Item(_configuration, String.Format("appData.logServerService.{{{0}}}.lastNr", _regionId), 0)); }
        }

        public Int32Item LastClen
        {
            get { return _lastClen ?? (_lastClen = new Int32Item(_configuration, String.Format("appData.logServerService.{{{0}}}.lastClen", _regionId), 0)); }
        }

        public ByteArrayItem LastDi
        {
            get { return _lastDi ?? (_lastDi = new ByteArrayItem(_configuration, String.Format("appData.logServerService.{{{0}}}.lastDi", _regionId), new byte[0])); }
        }
    }
}

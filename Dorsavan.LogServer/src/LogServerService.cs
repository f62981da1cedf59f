/*
 * A single shared service instance takes in application events, files each one into a region
 * looked up by the event's type and id, and flushes or closes those regions on request.
 * ReceiveEvent gets a region id from the LogServerDb singleton and creates the LogServerRegion the
 * first time that id appears. It also copies each event into the main application-info region
 * (Process, 1), unless a configured exception list matches the event. FlushData and Dispose both
 * select regions through GetRegions, where type Process means every open region and any other type
 * means at most one. Every access to the region dictionary is made while holding _lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Dorsavan.AppEvents;
using Dorsavan.Configuration.Provider;
using Dorsavan.Constants;
using Dorsavan.FileSystem;
using Dorsavan.LogServerDatabase;
using Dorsavan.Utils;

namespace Dorsavan.LogServer
{
    /// <summary>
    /// One object serves all calls, and calls may run at the same time, so the shared dictionary is
    /// guarded by _lock.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]

    public class LogServerService : ILogServerService, IDisposable
    {
        /// <summary>
        /// Keyed by the id from LogServerDb.GetRegionId. Entries are only added and never removed
        /// here, so a region stays open until Dispose.
        /// </summary>
        private Dictionary<int, LogServerRegion> _regionDictionary = new Dictionary<int, LogServerRegion>();
        /// <summary>
        /// Computed once in Init for (Process, 1) and used to route copies into the main
        /// application-info region.
        /// </summary>
        private int _mainAppInfoRegionId;
        private object _lock = new object();
        private List<CopyToAppItem> _blackList;
        private IConfigurationProvider _configurationProvider;
        private IFileSystemProvider _fileSystemProvider;
        /// <summary>
        /// Loaded from configuration on the first read and cached after that. Its only reader here
        /// is CanCopyToAppInfo, which runs under _lock.
        /// </summary>
        public List<CopyToAppItem> BlackList
        {
            get
            {
                if (_blackList == null)
                {
                    _blackList = LoadBlackList();
                }
                return _blackList;
            }
        }

        public LogServerService()
            : this(new ConfigurationProvider(), new FileSystemProvider())
        {
        }

        public LogServerService(IConfigurationProvider configurationProvider, IFileSystemProvider fileSystemProvider)
        {
            Init(configurationProvider, fileSystemProvider);
        }

        private void Init(IConfigurationProvider configurationProvider, IFileSystemProvider fileSystemProvider)
        {
            try
            {
                _configurationProvider = configurationProvider;
                _fileSystemProvider = fileSystemProvider;
                // These are assigned before Instance is read below, so the database singleton is
                // reached with these providers already set.
                LogServerDb.ConfigurationProvider = _configurationProvider;
                LogServerDb.FileSystemProvider = _fileSystemProvider;
                LogServerDb.Logger = Dorsavan.Utils.LogUtils.GetLogger();
                LogServerDb logServerDb = LogServerDb.Instance;
                _mainAppInfoRegionId = logServerDb.GetRegionId(AppEventType.Process, 1);
            }
            catch (Exception ex)
            {
                WriteLog(ex);
                // Rethrown after logging, so a failed setup fails construction instead of leaving
                // the main region id unset.
                throw;
            }
        }

        public void ReceiveEvent(AppEvent appEvent)
        {
            try
            {
                if (appEvent == null)
                {
                    // Thrown inside the try block, so a null event is logged like any other
                    // failure before it reaches the caller.
                    throw new ArgumentNullException("appEvent");
                }
                lock (_lock)
                {
                    LogServerDb logServerDb = LogServerDb.Instance;
                    int regionId = logServerDb.GetRegionId(appEvent.Type, appEvent.Id);
                    if (!_regionDictionary.ContainsKey(regionId))
                    {
                        LogServerDbRegion logServerDbRegion = logServerDb.CreateDbRegion(appEvent.Type, appEvent.Id);
                        _regionDictionary.Add(regionId, new LogServerRegion(logServerDbRegion, _fileSystemProvider, _configurationProvider));
                    }
                    _regionDictionary[regionId].AddEvent(appEvent);
                    // The second check stops a double write. For example, an event of type Process
                    // with id 1 maps to the main region itself and is stored only once.
                    if (CanCopyToAppInfo(appEvent.Type, appEvent.Id) && regionId != _mainAppInfoRegionId)
                    {
                        if (!_regionDictionary.ContainsKey(_mainAppInfoRegionId))
                        {
                            LogServerDbRegion logServerDbRegion = logServerDb.CreateDbRegion(AppEventType.Process, 1);
                            _regionDictionary.Add(_mainAppInfoRegionId, new LogServerRegion(logServerDbRegion, _fileSystemProvider, _configurationProvider));
                        }
                        // A copy, so the numbers and integrity set there do not overwrite the
                        // event kept in its own region's segment.
                        _regionDictionary[_mainAppInfoRegionId].AddEvent(appEvent.DeepClone());
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex);
                throw;
            }
        }

        /// <summary>
        /// The id 0 has no effect, because type Process selects every open region.
        /// </summary>
        public void FlushData()
        {
            FlushData(AppEventType.Process, 0);
        }

        public void FlushData(AppEventType eventType, int eventId)
        {
            try
            {
                lock (_lock)
                {
                    foreach (var region in GetRegions(eventType, eventId))
                    {
                        region.FlushCollection();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex);
                throw;
            }
        }

        private void CloseRegions()
        {
            CloseRegions(AppEventType.Process, 0);
        }

        private void CloseRegions(AppEventType eventType, int eventId)
        {
            lock (_lock)
            {
                foreach (var region in GetRegions(eventType, eventId))
                {
                    region.CloseCollection();
                }
            }
        }

        private IEnumerable<LogServerRegion> GetRegions(AppEventType eventType, int eventId)
        {
            try
            {
                // Process works as a wildcard here and returns the live Values collection. Callers
                // must finish iterating it while still holding _lock.
                if (eventType == AppEventType.Process)
                {
                    return _regionDictionary.Values;
                }
                else
                {
                    LogServerDb logServerDb = LogServerDb.Instance;
                    int regionId = logServerDb.GetRegionId(eventType, eventId);
                    if (_regionDictionary.ContainsKey(regionId))
                    {
                        return new LogServerRegion[] { _regionDictionary[regionId] };
                    }
                    else
                    {
                        // An id with no open region gives an empty sequence. Flushing or closing
                        // it then does nothing and creates no region.
                        return new LogServerRegion[] { };
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex);
                throw;
            }
        }

        public void Dispose()
        {
            try
            {
                WriteLog("LogServerService.Dispose() start");
                // Errors are logged and passed to LogLost, not rethrown, so Dispose does not
                // throw.
                CloseRegions();
            }
            catch (Exception ex)
            {
                WriteLog(ex);
                Dorsavan.Utils.LogUtils.LogLost(ex);
            }
            GC.SuppressFinalize(this);
        }

        public void WriteLog(params object[] objParams)
        {
            // The runtime type name is used as the source label of each log entry.
            Dorsavan.Constants.LogUtils.WriteLog(GetType().Name, objParams);
        }

        /// <summary>
        /// Returns false as soon as one entry matches. For example, an entry with type T and id "*"
        /// blocks every id of type T, while an entry with type T and id 5 blocks only id 5.
        /// </summary>
        private bool CanCopyToAppInfo(AppEventType type, int id)
        {
            bool canCopy = true;
            foreach (var item in BlackList)
            {
                if (item.Type == type)
                    if (item.Id.IsNumber(id) || item.Id.IsAsterisk())
                    {
                        canCopy = false;
                        break;
                    }
            }
            return canCopy;
        }
        
        private List<CopyToAppItem> LoadBlackList()
        {
            List<CopyToAppItem> list = new List<CopyToAppItem>();
            // Each string has the form "type;id", for example "3;17" or "3;*".
            string[] items = _configurationProvider.Configuration.LogServerService.CopyToAppInfoExceptions.GetValue();
            foreach (string item in items)
            {
                string[] arr = item.Split(';');
                // The type is read as an integer and cast to AppEventType. If either part is not
                // numeric, int.Parse throws, and the exception comes out of the BlackList getter.
                int itemType = int.Parse(arr[0]);
                IItem itemId;
                if (arr[1] == "*")
                {
                    itemId = new AsteriskItem();
                }
                else
                {
                    itemId = new NumberItem(int.Parse(arr[1]));
                }
                CopyToAppItem copyToAppItem = new CopyToAppItem { Type = (AppEventType)itemType, Id = itemId };
                list.Add(copyToAppItem);
            }
            return list;
        }
    }
}

/*
 * Gathers the events of one database region into a segment that is opened on demand and closed
 * once it holds the configured maximum count. Closing an opened segment writes its number, last
 * event number and integrity bytes into per-region application data, and the next segment starts
 * from those values. One lock object guards adding, creating and closing. Because the lock is
 * reentrant on the same thread, AddEvent can call the create and close paths while it already
 * holds the lock.
 */
using System;
using System.Globalization;
using Dorsavan.AppEvents;
using Dorsavan.Configuration.Provider;
using Dorsavan.Constants;
using Dorsavan.FileSystem;
using Dorsavan.LogServerDatabase;
using Dorsavan.Utils;

namespace Dorsavan.LogServer
{
	public class LogServerRegion
	{
		private LogServerRegionSegment _segment;
		private LogServerDbRegion _dbRegion;
		public LogServerDbRegion DbRegion
		{
			get { return _dbRegion; }
		}

		/// <summary>
		/// Each get and set goes through the configuration's application data for this region id.
		/// The value therefore lives beyond this object and is read again on every access.
		/// </summary>
		public int LastNr
		{
			get { return _configuration.AppData.LogServerService[_dbRegion.RegionId].LastNr.GetValue(); }
			set { _configuration.AppData.LogServerService[_dbRegion.RegionId].LastNr.SetValue(value); }
		}

		public int LastClen
		{
			get { return _configuration.AppData.LogServerService[_dbRegion.RegionId].LastClen.GetValue(); }
			set { _configuration.AppData.LogServerService[_dbRegion.RegionId].LastClen.SetValue(value); }
		}

		public byte[] LastDi
		{
			get { return _configuration.AppData.LogServerService[_dbRegion.RegionId].LastDi.GetValue(); }
			set { _configuration.AppData.LogServerService[_dbRegion.RegionId].LastDi.SetValue(value); }
		}

		private int _maxEventCount;
		/// <summary>
		/// Being static, this field is shared by every region, so each constructor call replaces it
		/// for all instances.
		/// </summary>
		private static IFileSystemProvider _fileSystem;
		private IConfigurationProvider _configuration;

		public LogServerRegion(
			LogServerDbRegion dbRegion,
			IFileSystemProvider fileSystemProvider,
			IConfigurationProvider configurationProvider)
		{
			try
			{
				if (dbRegion == null)
				{
					throw new ArgumentNullException("dbRegion");
				}

				_dbRegion = dbRegion;
				_fileSystem = fileSystemProvider;
				_configuration = configurationProvider;

				// The limit is read once here, so later configuration changes do not reach this
				// instance.
				_maxEventCount = _configuration.Local.LogServerDatabase[dbRegion.RegionId].MaxEventCount.GetValue();
			}
			catch (Exception e)
			{
				// The failure is logged and then rethrown, so callers still see the original
				// exception.
				WriteLog(e);
				throw;
			}
		}

		private object _lock = new object();

		public void AddEvent(AppEvent appEvent)
		{
			try
			{
				if (appEvent == null)
				{
					throw new ArgumentNullException("appEvent");
				}

				lock (_lock)
				{
					// EnsureCollection and FlushCollection take no lock of their own; here they
					// run under the lock AddEvent already holds.
					EnsureCollection();

					// A Time property is added only when missing. It uses the file system
					// provider's clock and the invariant format with milliseconds, so existing
					// times are kept.
					var timeProperty = appEvent.GetProperty("Time");
					if (timeProperty == null)
					{
						var time = _fileSystem.Now();
						timeProperty = new Property(
							"Time",
							time.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
						appEvent.PropertyCollection.Add(timeProperty);
					}

					_segment.AddEvent(appEvent);

					// With MaxEventCount 3, the third event closes the segment and the fourth
					// opens a new one. With 0 or less, every event is flushed right after it is
					// added.
					if (_segment.Count >= _maxEventCount)
					{
						FlushCollection();
					}
				}
			}
			catch (Exception e)
			{
				WriteLog(e);
				throw;
			}
		}

		public void EnsureCollection()
		{
			if (_segment != null)
			{
				return;
			}

			CreateCollection();
		}

		public void FlushCollection()
		{
			if (_segment == null)
			{
				return;
			}

			CloseCollection();
		}

		public void CreateCollection()
		{
			try
			{
				lock (_lock)
				{
					// The open segment is closed first, so its state is saved before the new
					// segment reads LastNr, LastClen and LastDi.
					if (_segment != null)
					{
						CloseCollection();
					}

					_segment = new LogServerRegionSegment(_fileSystem, this, LastNr, LastClen, LastDi);
				}
			}
			catch (Exception e)
			{
				WriteLog(e);
				throw;
			}
		}

		public void CloseCollection()
		{
			try
			{
				lock (_lock)
				{
					if (_segment == null)
					{
						return;
					}

					// Close runs before the state is read back, so the saved values reflect the
					// finished segment. A segment whose files were never made leaves the state of
					// the one before it.
					bool wasOpen = _segment.IsOpen;
					_segment.Close();
					if (wasOpen)
					{
						LastNr = _segment.Nr;
						LastClen = _segment.CollectionLastEventNr;
						LastDi = _segment.DataIntegrity;
					}

					// Clearing the field makes the next EnsureCollection create a fresh segment.
					_segment = null;
				}
			}
			catch (Exception e)
			{
				WriteLog(e);
				throw;
			}
		}

		/// <summary>
		/// Errors are logged and passed to LogLost instead of being rethrown.
		/// </summary>
		public void Dispose()
		{
			try
			{
				CloseCollection();
			}
			catch (Exception e)
			{
				WriteLog(e);
				Dorsavan.Utils.LogUtils.LogLost(e);
			}
		}

		private void WriteLog(params object[] objParams)
		{
			// The runtime type name tags each log line.
			Dorsavan.Constants.LogUtils.WriteLog(GetType().Name, objParams);
		}
	}
}

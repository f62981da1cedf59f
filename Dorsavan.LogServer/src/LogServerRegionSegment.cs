using System;
using System.IO;
using System.Linq;

using Dorsavan.AppEvents;
using Dorsavan.Constants;
using Dorsavan.FileSystem;

namespace Dorsavan.LogServer
{
    /// <summary> A log server region segment. </summary>
    internal class LogServerRegionSegment : IDisposable
    {
        /// <summary> The close tag. </summary>
        protected const string CLOSE_TAG = @"</AppEvents>";

        /// <summary> The file system. </summary>
        private static IFileSystemProvider _fileSystem;
        /// <summary> The region. </summary>
        private LogServerRegion _region;

        // file access
        /// <summary> The index path. </summary>
        private string _indexPath;
        /// <summary> Full pathname of the collection file. </summary>
        private string _collectionPath;

        // data
        /// <summary> The index. </summary>
        private AppEventCollectionIndex _index;
        /// <summary> The events. </summary>
        private AppEventCollection _events;
        /// <summary> The next event nr. </summary>
        protected int _nextEventNr;

        /// <summary> Number of previous. </summary>
        protected int _prevNr;
        /// <summary> The previous clen. </summary>
        protected int _prevClen;
        /// <summary> The previous di. </summary>
        protected byte[] _prevDi;

        /// <summary>
        /// Fixes the date directory. Files are created lazily on the first event, yet they still
        /// land in the directory of this date, not the date of the first write.
        /// </summary>
        private DateTime _startTime;

        /// <summary> Gets a value indicating the nr. </summary>
        /// <value> The nr. </value>
        public int Nr { get { return _index.Nr; } }
        /// <summary> Gets a value indicating the collection last event nr. </summary>
        /// <value> The collection last event nr. </value>
        public int CollectionLastEventNr { get { return _index.CollectionLastEventNr; } }
        /// <summary> Gets the data integrity. </summary>
        /// <value> The data integrity. </value>
        public byte[] DataIntegrity { get { return _index.DataIntegrity; }  }
        /// <summary> Gets the number of. </summary>
        /// <value> The count. </value>
        public int Count { get { return _index.CollectionEventCount; } }
        /// <summary> Gets a value indicating whether the segment's files were made and not yet closed. </summary>
        public bool IsOpen { get { return _events != null; } }
        /// <summary> Constructor. </summary>
        /// <param name="fileSystemProvider"> The file system provider. </param>
        /// <param name="region">             The region. </param>
        /// <param name="prevNr">             Number of previous. </param>
        /// <param name="prevClen">           The previous clen. </param>
        /// <param name="prevDi">             The previous di. </param>
        public LogServerRegionSegment(IFileSystemProvider fileSystemProvider, LogServerRegion region, int prevNr, int prevClen, byte[] prevDi)
            :
            this(fileSystemProvider, region, prevNr, prevClen, prevDi, DateTime.Now)
        {
        }

        /// <summary> Constructor. </summary>
        /// <param name="fileSystemProvider"> The file system provider. </param>
        /// <param name="region">             The region. </param>
        /// <param name="prevNr">             Number of previous. </param>
        /// <param name="prevClen">           The previous clen. </param>
        /// <param name="prevDi">             The previous di. </param>
        ///  <param name="startTime">             Time of the start. </param>
        public LogServerRegionSegment(
            IFileSystemProvider fileSystemProvider,
            LogServerRegion region,
            int prevNr,
            int prevClen,
            byte[] prevDi,
            DateTime startTime)
        {
            _fileSystem = fileSystemProvider;
            _region = region;
            _prevNr = prevNr;
            _prevClen = prevClen;
            _prevDi = prevDi;
            _startTime = startTime;

            // Numbering carries on from the previous segment: prevNr 3 and prevClen 120 give
            // segment Nr 4 with first event 121.
            _index = new AppEventCollectionIndex();
            _index.Nr = prevNr + 1;
            _nextEventNr = _prevClen + 1;
        }

        /// <summary> Adds an event to 'appEvent'. </summary>
        /// <exception cref="ArgumentNullException"> Thrown when one or more required arguments are null. </exception>
        /// <param name="appEvent"> The application event. </param>
        public void AddEvent(AppEvent appEvent)
        {
            try
            {
                // Checked before EnsureOpen, so a null event never creates files.
                if(appEvent == null)
                {
                    throw new ArgumentNullException("appEvent");
                }

                EnsureOpen();

                // Nr and the algorithm ids are set before the integrity step, which receives the
                // whole event.
                appEvent.Nr = GetNextNr();
                appEvent.PositionIntegrityAlgorithm = 1;
                appEvent.DataIntegrityAlgorithm = 1;

                // Each event is chained to the previous event of this segment. The first one is
                // chained to BitConverter.GetBytes(0) rather than to _prevDi; _prevDi is used only
                // for the index in Close.
                byte[] prevDi = _events.Events.Count > 0 ? _events.Events.Last().DataIntegrity : BitConverter.GetBytes(0);
                var integrity = ClientManagementService.Integrity.ComputeDataIntegrity(appEvent, prevDi);
                appEvent.PositionIntegrity = integrity.PositionIntegrity;
                appEvent.DataIntegrity = integrity.DataIntegrity;

                // Kept in memory, in the index, in the collection file, and then the whole index
                // is written again, so the index on disk follows every appended event.
                _events.Events.Add(appEvent);

                _index.AddEvent(appEvent);

                AppendEvent(appEvent);

                WriteIndex();


                
            }
            catch (Exception ex)
            {
                WriteLog(ex);
                throw;
            }
        }

        /// <summary> Appends an event. </summary>
        /// <param name="appEvent"> The application event. </param>
        private void AppendEvent(AppEvent appEvent)
        {
            // serializace objektu do XML
            String serializedEvent = AppEvents.Utils.SerializeAppEvent(appEvent);

            _fileSystem.AppendTextToFile(_collectionPath, serializedEvent);
        }

        /// <summary> Gets the next nr. </summary>
        /// <returns> The next nr. </returns>
        private int GetNextNr()
        {
            // The number is used up even when a later step of AddEvent throws.
            return _nextEventNr++;
        }

        /// <summary> Ensure open. </summary>
        private void EnsureOpen()
        {
            // A segment that never receives an event writes no files.
            if (_events == null)
            {
                Create();
            }
        }

        /// <summary> Creates this object. </summary>
        public void Create()
        {
            try
            {
                // Reopening finalizes the current files first; the new ones then get free,
                // suffixed names because Nr is unchanged.
                if (_events != null)
                {
                    Close();
                }

                // vytvoření adresáře pro dané časové pásmo
                string regionDatePart = _startTime.ToString("yyyy-MM-dd");
                // Example: a start time on 5 March 2021 gives the subdirectory "2021-03-05" under
                // the region root.
                string regionLogDir = Path.Combine(_region.DbRegion.RootDirectory, regionDatePart);

                if (_fileSystem.ExistsDirectory(regionLogDir) == false)
                {
                    _fileSystem.CreateDirectory(regionLogDir);
                }

                // název datového souboru
                string collectionFileName = string.Format("{0}.{1}.{2}", _region.DbRegion.FilePrefix, _index.Nr, "tmpXml");
                _collectionPath = GetFirstFree(Path.Combine(regionLogDir, collectionFileName));
                _index.CollectionFileName = Path.GetFileName(_collectionPath);
                
                // název souboru indexu
                string indexFileName = Path.ChangeExtension(
                    collectionFileName, 
                    string.Format("index.{0}", "tmpXml"));
                
                // Each name is made free on its own, so the log and its index can end up with
                // different suffixes.
                _indexPath = GetFirstFree(Path.Combine(regionLogDir, indexFileName));
                
                WriteIndex();
                WriteFileBegin();
                
                // Set last: if any step above throws, the segment stays unopened and the next
                // AddEvent tries Create again.
                _events = new AppEventCollection();
            }
            catch (Exception ex)
            {
                WriteLog(ex);
                throw;
            }
        }

        /// <summary>
        /// Serializes the whole index and writes it to the temporary index path on every call.
        /// </summary>
        protected void WriteIndex()
        {
            String serializedIndex = AppEvents.Utils.SerializeAppEventCollectionIndex(_index);

            _fileSystem.CreateTextFile(_indexPath, serializedIndex);
        }

        protected void WriteFileBegin()
        {
            // Opens the AppEvents element without closing it; events are appended after it.
            string fileBegin = @"<?xml version=""1.0"" encoding=""utf-8""?>" + Environment.NewLine +
                @"<AppEvents>" + Environment.NewLine;

            _fileSystem.CreateTextFile(_collectionPath, fileBegin);
        }

        /// <summary> Closes this object. </summary>
        public void Close()
        {
            try
            {
                if (_events == null)
                {
                    // no segment to close
                    return;
                }


                WriteLog("Close() tmp index file", _indexPath);
                WriteLog("Close() tmp log file", _collectionPath);

                _fileSystem.AppendTextToFile(_collectionPath, CLOSE_TAG);

                // Chains this segment's index to the previous segment through _prevDi, over the
                // terminated log, as the integrity check reads it.
                ClientManagementService.Integrity.SetIndexIntegrity(_indexPath, _index, _prevDi);

                // "P.4.tmpXml" becomes "P.4.xml" and "P.4.index.tmpXml" becomes "P.4.index.xml"; a
                // suffixed "P.4.tmpXml2" also maps to "P.4.xml".
                string regularIndexPath = Path.ChangeExtension(_indexPath, "xml");
                string regularLogPath = Path.ChangeExtension(_collectionPath, "xml");

                WriteLog("Close() index file", regularIndexPath);
                WriteLog("Close() log file", regularLogPath);

                // The index is rewritten with the final log name before either file is renamed.
                _index.CollectionFileName = Path.GetFileName(regularLogPath);

                WriteIndex();

                // rename tmp log file
                if (_collectionPath != regularLogPath)
                {
                    _fileSystem.MoveFile(_collectionPath, regularLogPath);
                }

                // rename tmp index file
                if (_indexPath != regularIndexPath)
                {
                    _fileSystem.MoveFile(_indexPath, regularIndexPath);
                }

                // clear
                _events = null;
            }
            catch (Exception ex)
            {
                WriteLog(ex);
                throw;
            }
        }

        /// <summary> Gets the first free. </summary>
        /// <param name="filePath"> Full pathname of the file. </param>
        /// <returns> The first free. </returns>
        private static string GetFirstFree(string filePath)
        {
            int attempt = 1;
            string path;

            do
            {
                // The counter is appended after the extension: when "P.4.tmpXml" exists the next
                // tries are "P.4.tmpXml2", "P.4.tmpXml3" and so on.
                path = attempt == 1 ? filePath : string.Format("{0}{1}", filePath, attempt);
                attempt++;
            } while (_fileSystem.ExistsFile(path));

            return path;
        }

        /// <summary> Writes a log. </summary>
        /// <param name="objParams"> Additional parameters. </param>
        private void WriteLog(params object[] objParams)
        {
            LogUtils.WriteLog(GetType().Name, objParams);
        }

        #region IDisposable Members

        /// <summary> Executes the application defined tasks associated with freeing, releasing, or resetting unmanaged resources. </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Close only runs on explicit disposal; from the finalizer the objects it touches may
            // already be finalized.
            if (disposing == true)
            {
                Close();
            }
        }

        /// <summary> Destructor. </summary>
        ~LogServerRegionSegment()
        {
            Dispose(false);
        }

        #endregion
    }
}

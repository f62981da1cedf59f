/*
 * Rebuilds log segments left behind as temporary index files in each region. For every region, the
 * tmpXml index files are grouped by segment number. Each group is joined with the region's regular
 * indexes of the same number and with the index of the number just before it. Each group is then
 * replayed into a fresh segment from the events that can still be read, and the old index and
 * collection files are moved or removed. The static LogServerDb providers set in the constructor
 * are shared by every later step.
 */
using System;
using System.Collections.Generic;

using System.Linq;

using Dorsavan.AppEvents;
using Dorsavan.LogServerDatabase;

using Dorsavan.Utils;
using Dorsavan.Constants;
using System.IO;
using Dorsavan.FileSystem;
using Dorsavan.Configuration.Provider;
using Dorsavan.Configuration;

namespace Dorsavan.LogServer {
    class LogRecovery {
        private LogRepair _repairer;
        public LogRecovery() {
            // These static providers are assigned before LogRepair is built, because its
            // constructor reads them from LogServerDb.
            LogServerDb.Logger = Utils.LogUtils.GetLogger();
            LogServerDb.ConfigurationProvider = new ConfigurationProvider();
            LogServerDb.FileSystemProvider = new FileSystemProvider();

            _repairer = new LogRepair(LogServerDb.FileSystemProvider, LogServerDb.Logger);
        }
        public void RecoveryLogs() {
            foreach (var region in LogServerDb.Instance.GetAllRegions()) {
                // Each region gets its own LogServerRegion, built on the shared file system and
                // configuration providers.
                var dbRegion = LogServerDb.Instance.CreateDbRegion(region.RowNumber);
                LogServerRegion serverRegion = new LogServerRegion(
                    dbRegion,
                    LogServerDb.FileSystemProvider,
                    LogServerDb.ConfigurationProvider
                );
                RecoveryDbRegionLogs(serverRegion);
            }
        }

        /// <summary>
        /// Gathers the index files of one segment number in a region, together with the index of
        /// the segment before it, which seeds the rebuilt segment.
        /// </summary>
        public class SegmentRow {
            public LogServerRegion Region;

            public AppEventCollectionIndex Previous;
            public List<IndexInfoEx> Row = new List<IndexInfoEx>();
        }
        public void RecoveryDbRegionLogs(LogServerRegion serverRegion) {
            List<IndexInfoEx> indexesTmpXml = LogServerDbRegion.GetSortedListOfAllIndexFiles(
                serverRegion.DbRegion.FileSystemProvider,
                serverRegion.DbRegion.RootDirectory,
                string.Format(
                    "{0}*",
                    "tmpXml"
                )
            );
            // With no tmpXml index files the region has nothing to recover and its regular indexes
            // are not read.
            if (indexesTmpXml.Count <= 0)
                return;

            Dictionary<int, SegmentRow> segmentsRows = new Dictionary<int, SegmentRow>();
            foreach (IndexInfoEx indexInfo in indexesTmpXml) {
                // Segment rows are keyed by segment number, so several tmpXml files with the same
                // number end up in one row.
                if (!segmentsRows.ContainsKey(indexInfo.IndexInfo.Nr))
                    segmentsRows.Add(
                        indexInfo.IndexInfo.Nr,
                        new SegmentRow { Region = serverRegion }
                    );
                segmentsRows[indexInfo.IndexInfo.Nr].Row.Add(indexInfo);
            }

            List<IndexInfoEx> allIndexes = serverRegion.DbRegion.GetIndexes();
            foreach (IndexInfoEx indexInfo in allIndexes) {
                if (segmentsRows.ContainsKey(indexInfo.IndexInfo.Nr)) {
                    // The returned index is not used here. If the file cannot be deserialized,
                    // GetIndex repairs it on disk before it joins the row.
                    GetIndex(indexInfo, allIndexes);
                    segmentsRows[indexInfo.IndexInfo.Nr].Row.Add(indexInfo);
                }
                // An index numbered one below a pending row becomes that row's Previous. For
                // example, index 7 seeds the row for segment 8.
                if (segmentsRows.ContainsKey(indexInfo.IndexInfo.Nr + 1)) {
                    segmentsRows[indexInfo.IndexInfo.Nr + 1].Previous = GetIndex(indexInfo, allIndexes);
                }
            }

            foreach (SegmentRow segmentRow in segmentsRows.Values) {
                // Each row is recovered inside its own try, so a failure is logged and the
                // remaining rows still run.
                try {
                    // No earlier index was found, or its repair failed and GetIndex gave null. The
                    // segment then starts from an empty default index.
                    if (segmentRow.Previous == null)
                        segmentRow.Previous = GetDefaultIndex();
                    RecoverySegment(segmentRow);
                } catch (Exception e) {
                    Utils.LogUtils.LogLost(e);
                }
            }
        }
        /// <summary>
        /// A starting index with empty DataIntegrity and every other member left at its default,
        /// used when no earlier index exists.
        /// </summary>
        private AppEventCollectionIndex GetDefaultIndex() {
            AppEventCollectionIndex index = new AppEventCollectionIndex();
            index.DataIntegrity = new byte[0];

            return index;
        }
        /// <summary>
        /// Reads the index file. If it cannot be deserialized, the index before it in the list is
        /// loaded first, recursively, so a chain of damaged files is repaired from the oldest
        /// readable one. That earlier index is handed to the repairer, and the file is read again.
        /// Null comes back when the repair fails.
        /// </summary>
        private AppEventCollectionIndex GetIndex(IndexInfoEx indexInfo, List<IndexInfoEx> indexes) {
            try {
                return AppEvents.Utils.DeserializeAppEventCollectionIndexFromFile(indexInfo.IndexFileName);
            } catch (InvalidOperationException) {
                AppEventCollectionIndex index = null;

                int idx = indexes.IndexOf(indexInfo);
                // The first entry, or one missing from the list, has no predecessor and falls back
                // to the default index.
                if (idx == 0 || idx < 0)
                    index = GetDefaultIndex();
                else
                    index = GetIndex(indexes[idx - 1], indexes);

                if (!_repairer.Repair(indexInfo.IndexFileName, index))
                    return null;
                return AppEvents.Utils.DeserializeAppEventCollectionIndexFromFile(indexInfo.IndexFileName);
            }
        }
        public void RecoverySegment(SegmentRow segmentRow) {
            LogServerRegionSegment newSegment = null;
            // Path.GetExtension returns the last extension with its dot, so this is compared
            // against ".xml".
            string extensionXml = string.Format(".{0}", "xml");

            foreach (IndexInfoEx row in segmentRow.Row) {
                string collectionFileName = null;
                try {
                    AppEventCollectionIndex collectionIndex = AppEvents.Utils.DeserializeAppEventCollectionIndexFromFile(row.IndexFileName);
                    collectionFileName = Path.Combine(
                        Path.GetDirectoryName(row.IndexFileName),
                        collectionIndex.CollectionFileName
                    );
                } catch (InvalidOperationException) {
                    // при глючном index пробуем взять имя фала из него самого
                    collectionFileName = Path.Combine(
                       Path.GetDirectoryName(row.IndexFileName),
                       Path.GetFileName(row.IndexFileName).Replace(".index", string.Empty)
                    );
                }
                // Only the events the repairer can still read from the collection file are
                // replayed. Damaged entries are dropped.
                List<AppEvent> events = _repairer.GetUndamagedObjects<AppEvent>(collectionFileName);

                // The first row creates the segment, seeded with the previous index's number, last
                // event number and integrity data, and with this row's date. Later rows only add
                // events.
                if (newSegment == null)
                    newSegment = new LogServerRegionSegment(
                        LogServerDb.FileSystemProvider,
                        segmentRow.Region,
                        segmentRow.Previous.Nr,
                        segmentRow.Previous.CollectionLastEventNr,
                        segmentRow.Previous.DataIntegrity,
                        row.IndexInfo.Date
                    );

                foreach (AppEvent appEvent in events)
                    newSegment.AddEvent(appEvent);

                string extension = Path.GetExtension(row.IndexFileName);
                // An index with an .xml extension is kept under an integrity name. For example,
                // a.index.xml becomes a.integrity.xml. Other indexes are deleted.
                if (extension == extensionXml) {
                    string integrityIndexFileName = row.IndexFileName.Replace(".index.", ".integrity.");
                    LogServerDb.FileSystemProvider.MoveFile(
                        row.IndexFileName,
                        integrityIndexFileName
                    );
                } else {
                    LogServerDb.FileSystemProvider.DeleteFile(row.IndexFileName);
                }

                // The old collection file is removed once its events have been copied into the new
                // segment.
                LogServerDb.FileSystemProvider.DeleteFile(collectionFileName);
            }
            // A row with no index files never creates a segment, so there is nothing to close.
            if (newSegment == null)
                return;

            newSegment.Close();
            // The region's last number, last event number and integrity data move only forward. A
            // rebuilt segment older than the current last one leaves them unchanged.
            if (newSegment.Nr > segmentRow.Region.LastNr) {
                segmentRow.Region.LastNr = newSegment.Nr;
                segmentRow.Region.LastClen = newSegment.CollectionLastEventNr;
                segmentRow.Region.LastDi = newSegment.DataIntegrity;
            }
        }
    }
}

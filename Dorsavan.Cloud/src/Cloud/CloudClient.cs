/*
 * Stores a client's data in S3 under a per-client directory taken from AS3Configuration.
 * Time-stamped "wa" log uploads go to the logs bucket, and named settings files go to the settings
 * bucket. Two AS3Client instances share credentials and the service URL, and the settings client
 * falls back to the logs client when a call fails. The listing methods page through S3 results and
 * return DataId key/version pairs, which the Get methods then download to a file or to memory.
 * Progress from both clients is re-raised as ProgressArgs through this class's own events.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Amazon.Runtime;
using Amazon.S3.Model;
using Dorsavan.AppEvents;
using Dorsavan.AppLog;
using Dorsavan.Configuration;
using Dorsavan.Configuration.Provider;

namespace Dorsavan.Cloud
{
    public class CloudClient
    {
        /// <summary>
        /// UTC timestamp used as a directory name. Because the fields run from largest to smallest,
        /// string order matches time order, and a shared leading substring is a shared time range.
        /// </summary>
        const string DATETIMEFORMAT = "yyyyMMddHHmmss";

        private IConfigurationProvider _configuration;
        /// <summary>
        /// Supplies the per-client directory and the bucket names.
        /// </summary>
        AS3Configuration _as3Configuration;

        /// <summary>
        /// Client for the logs bucket; it also serves as the settings client's backup and has no
        /// backup of its own.
        /// </summary>
        private AS3Client _as3Client;
        private AS3Client _as3SettingsClient;

        public event EventHandler<ProgressArgs> PutObjectProgressEvent;

        public event EventHandler<ProgressArgs> WriteObjectProgressEvent;

        /// <summary>
        /// The key and secret are read from configuration in protected form and unprotected here
        /// before the clients are built. The settings client is given the logs client as its
        /// backup, so failed settings reads and writes land in the logs bucket.
        /// </summary>
        public CloudClient(IConfigurationProvider configuration)
        {
            _configuration = configuration;
            _as3Configuration = new AS3Configuration(configuration);
            string as3Key = Configuration.Utils.Unprotect(_configuration.Configuration.Cloud.AS3Key.GetValue());
            string as3SecretKey = Configuration.Utils.Unprotect(_configuration.Configuration.Cloud.AS3SecretKey.GetValue());
            _as3Client = CreateAS3Client(as3Key, as3SecretKey, _as3Configuration.GetBucket(AS3Configuration.Bucket.Logs));
            _as3SettingsClient = CreateAS3Client(as3Key, as3SecretKey, _as3Configuration.GetBucket(AS3Configuration.Bucket.Settings));
            _as3SettingsClient.BackupAS3Client = _as3Client;
        }

        /// <summary>
        /// Both clients get the same ServiceUrl and the same progress handlers, so CloudClient
        /// subscribers see progress from either bucket without knowing which one raised it.
        /// </summary>
        private AS3Client CreateAS3Client(string key, string secretKey, string bucket)
        {
            var client = new AS3Client(key, secretKey);
            client.BucketName = bucket;
            client.ServiceUrl = _configuration.Configuration.Cloud.AS3ServiceUrl.GetValue();
            client.PutObjectProgressEvent += _as3Client_PutObjectProgressEvent;
            client.WriteObjectProgressEvent += _as3Client_WriteObjectProgressEvent;
            return client;
        }

        /// <summary>
        /// Re-raises the SDK upload progress with this CloudClient as sender; nothing is built when
        /// there are no subscribers.
        /// </summary>
        void _as3Client_PutObjectProgressEvent(object sender, StreamTransferProgressArgs e)
        {
            if (PutObjectProgressEvent != null)
            {
                ProgressArgs args = new ProgressArgs(e.PercentDone, e.TotalBytes, e.TransferredBytes);
                PutObjectProgressEvent(this, args);
            }
        }

        void _as3Client_WriteObjectProgressEvent(object sender, WriteObjectProgressArgs e)
        {
            if (WriteObjectProgressEvent != null)
            {
                ProgressArgs args = new ProgressArgs(e.PercentDone, e.TotalBytes, e.TransferredBytes);
                WriteObjectProgressEvent(this, args);
            }
        }

        /// <summary>
        /// A null path gives the client directory itself, "&lt;dir&gt;"; otherwise
        /// "&lt;dir&gt;/&lt;path&gt;".
        /// </summary>
        private string GetClientPath(string path)
        {
            if (path == null)
            {
                return _as3Configuration.GetDirPath();
            }
            return string.Format("{0}{1}{2}",
                _as3Configuration.GetDirPath(),
                AS3Client.AmazonDirSeparator,
                path);
        }

        /// <summary>
        /// Chained with GetClientPath: a null path gives "&lt;dir&gt;/log" and "x" gives
        /// "&lt;dir&gt;/log/x".
        /// </summary>
        private string GetLogPath(string path)
        {
            return GetClientPath(path == null ? "log" : string.Format("log{0}{1}",
                AS3Client.AmazonDirSeparator,
                path));
        }

        /// <summary>
        /// GetWaDataPath("T") expands through GetLogPath("wa/T") to "&lt;dir&gt;/log/wa/T"; a null
        /// path gives "&lt;dir&gt;/log/wa".
        /// </summary>
        public string GetWaDataPath(string path)
        {
            return GetLogPath(path == null ? "wa" : string.Format("wa{0}{1}",
                AS3Client.AmazonDirSeparator,
                path));
        }

        /// <summary>
        /// Gives "&lt;dir&gt;/settings", or "&lt;dir&gt;/settings/&lt;path&gt;" when a path is
        /// given.
        /// </summary>
        public string GetSettingsPath(string path)
        {
            return GetClientPath(path == null ? "settings" : string.Format("settings{0}{1}",
                AS3Client.AmazonDirSeparator,
                path));
        }

        // Wa

        // Wa List

        public List<DataId> ListWaData(DateTime? from)
        {
            // The upper bound is the current local time and is exclusive.
            return ListWaData(from, DateTime.Now);
        }

        /// <summary>
        /// Lists every version whose timestamp directory falls in [from, to). Either bound may be
        /// null, and a null bound is not checked.
        /// </summary>
        public List<DataId> ListWaData(DateTime? from, DateTime? to)
        {
            string strFrom = null;
            string path = null;

            {
                string strTo = null;

                // With both bounds set, the listing prefix is narrowed to the leading characters
                // that both UTC timestamps share. For example, two times on the same UTC day share
                // their first eight characters, so only that day's directories are listed. When
                // the bounds share nothing, the prefix is just "<dir>/log/wa/".
                if (from != null && to != null)
                {
                    strFrom = ((DateTime)from).ToUniversalTime().ToString(DATETIMEFORMAT, CultureInfo.InvariantCulture);
                    strTo = ((DateTime)to).ToUniversalTime().ToString(DATETIMEFORMAT, CultureInfo.InvariantCulture);
                    // Both strings are fourteen characters long, so indexing strTo by the position
                    // in strFrom stays in range.
                    path = new string(strFrom.TakeWhile((c, i) => strTo[i] == c).ToArray());
                }
            }

            path = GetWaDataPath(path);
            WriteLog("ListWaData() dir", path);

            var versions = new List<DataId>();
            Boolean allFetched = false;
            string marker = null;
            string versionMarker = null;
            // Pages with the key and version markers until the listing is no longer truncated.
            // Items from all pages go into one list.
            while (!allFetched)
            {

                ListVersionsResponse response = _as3Client.ListVersions(path, marker, versionMarker);
                {
                    allFetched = !response.IsTruncated;
                    marker = response.NextKeyMarker;
                    versionMarker = response.NextVersionIdMarker;
                    WriteLog("ListWaData() count", response.Versions.Count);
                    foreach (var version in response.Versions)
                    {
                        try
                        {
                            // Keys look like "<dir>/log/wa/<timestamp>/<name>", so the second-last
                            // segment is the time of upload.
                            string[] keyParts = version.Key.Split(new string[] { AS3Client.AmazonDirSeparator }, StringSplitOptions.None);
                            // AssumeUniversal without AdjustToUniversal reads the text as UTC and
                            // returns local time, so it can be compared directly with the local
                            // from and to values.
                            DateTime dtItem = DateTime.ParseExact(keyParts[keyParts.Length - 2],
                                DATETIMEFORMAT, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
                            // The prefix only narrows the listing, so the exact bounds are checked
                            // again here, which drops the listed items that fall outside the
                            // range.
                            if ((from != null && dtItem < from) || (to != null && dtItem >= to))
                            {
                                WriteLog("Item", dtItem, version.Key, version.VersionId, "not included");
                                continue;
                            }
                            WriteLog("Item", dtItem, version.Key, version.VersionId, "included");

                            versions.Add(new DataId
                            {
                                Key = version.Key,
                                Version = version.VersionId
                            });
                        }
                        catch (Exception e)
                        {
                            WriteLog(e);
                            AppLogClient.QuickSendException(e,
                                new Property("AS3Key", version.Key),
                                new Property("AS3Version", version.VersionId == null ? "(null)" : version.VersionId));
                        }
                    }
                }
            }
            return versions;
        }

        // Wa Put

        public void PutWaData(string filePath)
        {
            PutWaData(filePath, DateTime.Now);
        }

        /// <summary>
        /// The upload time, in UTC, becomes the directory and a new GUID becomes the file name.
        /// Uploads within the same second therefore still get distinct keys, and ListWaData can
        /// recover the time from the key.
        /// </summary>
        public void PutWaData(string filePath, DateTime time)
        {
            _as3Client.UploadFile(GetWaDataPath(time.ToUniversalTime().ToString(DATETIMEFORMAT, CultureInfo.InvariantCulture)),
                Guid.NewGuid().ToString(), filePath);
        }

        public void PutWaData(Stream stream)
        {
            PutWaData(stream, DateTime.Now);
        }

        public void PutWaData(Stream stream, DateTime time)
        {
            _as3Client.UploadStream(GetWaDataPath(time.ToUniversalTime().ToString(DATETIMEFORMAT, CultureInfo.InvariantCulture)),
                Guid.NewGuid().ToString(), stream);
        }
        
        /// <summary>
        /// Saves the chosen version into fileDir under the key's last segment, overwriting any file
        /// of that name, and returns the local path. The response is disposed before returning.
        /// </summary>
        public string GetWaData(DataId remoteId, string fileDir)
        {
            string fileName = AS3Client.GetFileNameFromKey(remoteId.Key);
            using (_as3Client.DownloadFileVersion(remoteId.Key, remoteId.Version, fileDir, fileName))
            {
                return Path.Combine(fileDir, fileName);
            }
        }

        /// <summary>
        /// Reads the whole object into memory, so large objects are held entirely in the returned
        /// array.
        /// </summary>
        public byte[] GetWaData(DataId remoteId)
        {
            using (var response = _as3Client.DownloadFileVersion(remoteId.Key, remoteId.Version))
            {
                using (var ms = new MemoryStream())
                {
                    response.ResponseStream.CopyTo(ms);
                    return ms.ToArray();
                }
            }
        }
        
        // Settings

        // Setting List

        public List<DataId> ListSettings()
        {
            var settings = new List<DataId>();
            Boolean allFetched = false;
            string marker = null;
            while (!allFetched)
            {
                var response = _as3SettingsClient.ListObjects(GetSettingsPath(null), marker);
                {
                    allFetched = !response.IsTruncated;
                    // The next page starts after the key given by NextMarker.
                    marker = response.NextMarker;
                    foreach (var s3Object in response.S3Objects)
                    {
                        settings.Add(new DataId
                        {
                            Key = s3Object.Key
                        });
                    }
                }
            }
            return settings;
        }

        /// <summary>
        /// Returns the version that comes after the given one for the same key, or null when there
        /// is none. It reads a single page of versions.
        /// </summary>
        public DataId GetNextSetting(DataId remoteId)
        {
            // The versions of the key, newest first; the next one is the first after the given
            // version (after the newest when no version is given).
            var response = _as3SettingsClient.ListVersions(remoteId.Key);
            {
                if (response.Versions.Count <= 0)
                {
                    return null;
                }
                // With a null Version nothing is skipped by SkipWhile, and Skip(1) drops the
                // newest entry. A Version that is not found skips everything, giving null. Delete
                // markers are passed over.
                foreach (var version in response.Versions.SkipWhile(v => remoteId.Version != null && v.VersionId != remoteId.Version).Skip(1))
                {
                    if (!version.IsDeleteMarker && version.Key == remoteId.Key)
                    {
                        return new DataId
                        {
                            Key = version.Key,
                            Version = version.VersionId
                        };
                    }
                }
            }
            return null;
        }

        // Setting Put

        public void PutSetting(string filePath)
        {
            PutSetting(filePath, Path.GetFileName(filePath));
        }

        /// <summary>
        /// Uploads to the settings bucket and then explicitly to the backup bucket, so both hold
        /// the file. If the primary upload fails, the backup already received the file through the
        /// fallback and gets it a second time here.
        /// </summary>
        public void PutSetting(string filePath, string remoteName)
        {
            string path = GetSettingsPath(null);
            _as3SettingsClient.UploadFile(path, remoteName, filePath);
            if (_as3SettingsClient.BackupAS3Client != null)
            {
                _as3SettingsClient.BackupAS3Client.UploadFile(path, remoteName, filePath);
            }
            // OldSettingPath in local configuration remembers the last settings directory written.
            // When the directory has changed, the file is also written under the old directory and
            // the new directory is stored.
            var oldPath = _configuration.Local.Cloud.OldSettingPath.GetValue();
            if (path != oldPath)
            {
                // Failures here are logged and reported, not thrown. OldSettingPath is then left
                // unchanged, so the next PutSetting tries the old directory again.
                try
                {
                    if (!string.IsNullOrEmpty(oldPath))
                    {
                        _as3SettingsClient.UploadFile(oldPath, remoteName, filePath);
                    }
                    if (!string.IsNullOrEmpty(oldPath) && _as3SettingsClient.BackupAS3Client != null)
                    {
                        _as3SettingsClient.BackupAS3Client.UploadFile(oldPath, remoteName, filePath);
                    }
                    _configuration.Local.Cloud.OldSettingPath.SetValue(path);
                }
                catch (Exception e)
                {
                    WriteLog(e);
                    AppLogClient.QuickSendException(e);
                }
            }
        }

        /// <summary>
        /// Same flow as the file overload, for a stream that must support seeking. The caller's
        /// stream is sent only in the first upload and stays open afterwards.
        /// </summary>
        public void PutSetting(Stream stream, string remoteName)
        {
            string path = GetSettingsPath(null);
            // The copies get the whole stream from its start, as the first upload sends it.
            byte[] bytes;
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                bytes = copy.ToArray();
            }
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            _as3SettingsClient.UploadStream(path, remoteName, stream);
            if (_as3SettingsClient.BackupAS3Client != null)
            {
                using (var ms = new MemoryStream(bytes))
                {
                    _as3SettingsClient.BackupAS3Client.UploadStream(path, remoteName, ms);
                }
            }
            // Same old-directory handling as the file overload, with each copy sent from its own
            // MemoryStream over the saved bytes.
            var oldPath = _configuration.Local.Cloud.OldSettingPath.GetValue();
            if (path != oldPath)
            {
                try
                {
                    if (!string.IsNullOrEmpty(oldPath))
                    {
                        using (var ms = new MemoryStream(bytes))
                        {
                            _as3SettingsClient.UploadStream(oldPath, remoteName, ms);
                        }
                    }
                    if (!string.IsNullOrEmpty(oldPath) && _as3SettingsClient.BackupAS3Client != null)
                    {
                        using (var ms = new MemoryStream(bytes))
                        {
                            _as3SettingsClient.BackupAS3Client.UploadStream(oldPath, remoteName, ms);
                        }
                    }
                    _configuration.Local.Cloud.OldSettingPath.SetValue(path);
                }
                catch (Exception e)
                {
                    WriteLog(e);
                    AppLogClient.QuickSendException(e);
                }
            }
        }

        /// <summary>
        /// Same download-to-file flow as GetWaData, but for the settings bucket, with the logs
        /// bucket as fallback.
        /// </summary>
        public string GetSetting(DataId remoteId, string fileDir)
        {
            string fileName = AS3Client.GetFileNameFromKey(remoteId.Key);
            using (_as3SettingsClient.DownloadFileVersion(remoteId.Key, remoteId.Version, fileDir, fileName))
            {
                return Path.Combine(fileDir, fileName);
            }
        }

        public byte[] GetSetting(DataId remoteId)
        {
            using (var response = _as3SettingsClient.DownloadFileVersion(remoteId.Key, remoteId.Version))
            {
                using (var ms = new MemoryStream())
                {
                    response.ResponseStream.CopyTo(ms);
                    return ms.ToArray();
                }
            }
        }

        public void WriteLog(params object[] objParams)
        {
            Constants.LogUtils.WriteLog(GetType().Name, objParams);
        }

        /// <summary>
        /// Identifies one stored object; a null Version means the current version when downloading.
        /// </summary>
        public class DataId
        {
            public string Key;
            public string Version;
        }

        /// <summary>
        /// Progress values copied from the SDK's event arguments, so subscribers need no SDK types.
        /// </summary>
        public class ProgressArgs : EventArgs
        {
            public int PercentDone { get; private set; }
            public long TotalBytes { get; private set; }
            public long TransferredBytes { get; private set; }

            public ProgressArgs(int percentDone, long totalBytes, long transferredBytes)
            {
                PercentDone = percentDone;
                TotalBytes = totalBytes;
                TransferredBytes = transferredBytes;
            }
        }
    }
}

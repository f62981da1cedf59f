/*
 * Wraps the AWS SDK S3 client for one bucket: it lists objects and versions, uploads files or
 * streams under a "dir/name" key, and downloads objects or specific versions. Each call builds a
 * new AmazonS3Client from the stored credentials and ServiceUrl, runs one request and disposes the
 * client. If a call throws any exception, it is repeated with the same arguments on
 * BackupAS3Client when one is set; otherwise the exception is rethrown. Upload progress is
 * reported by attaching PutObjectProgressEvent to each request, and download progress by attaching
 * WriteObjectProgressEvent to each response.
 */
using System;
using System.IO;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;

namespace Dorsavan.Cloud
{
    public class AS3Client
    {
        /// <summary>
        /// Used only when ServiceUrl is null or empty; a custom service URL carries no region here.
        /// </summary>
        private static readonly RegionEndpoint DEFAULT_REGION = RegionEndpoint.EUWest1;

        /// <summary>
        /// Joins a directory prefix and a file name into a key in the upload methods, and marks
        /// where the file name starts in GetFileNameFromKey.
        /// </summary>
        public const string AmazonDirSeparator = "/";

        /// <summary>
        /// Returns the text after the last separator: "a/b/c" gives "c", "c" gives "c" and "a/"
        /// gives an empty string. A null key throws NullReferenceException.
        /// </summary>
        public static string GetFileNameFromKey(string amazonFilePath)
        {
            int i = amazonFilePath.LastIndexOf(AmazonDirSeparator);
            if (i == -1)
            {
                return amazonFilePath;
            }
            return amazonFilePath.Substring(i + 1);
        }

        public string BucketName { get; set; }

        /// <summary>
        /// The S3 service address (configuration.cloud.AS3ServiceUrl, e.g. http://127.0.0.1:26541/,
        /// addressed path-style); empty for Amazon S3 in DEFAULT_REGION.
        /// </summary>
        public string ServiceUrl { get; set; }

        /// <summary>
        /// The credentials are kept rather than a client, because every operation creates and
        /// disposes its own SDK client.
        /// </summary>
        private string _accessKeyId;
        private string _secretAccessKey;

        /// <summary>
        /// Each operation catches any exception and repeats the same call here. The backup's own
        /// methods do the same, so a chain of backups is tried in turn until one has no backup, and
        /// that client's exception reaches the caller.
        /// </summary>
        public AS3Client BackupAS3Client { get; set; }

        /// <summary>
        /// Attached to each PutObjectRequest, so handlers receive the SDK's per-upload progress.
        /// </summary>
        public event EventHandler<StreamTransferProgressArgs> PutObjectProgressEvent;
        /// <summary>
        /// Attached to each GetObjectResponse rather than to a request.
        /// </summary>
        public event EventHandler<WriteObjectProgressArgs> WriteObjectProgressEvent;

        public AS3Client(string accessKeyId, string secretAccessKey)
        {
            _accessKeyId = accessKeyId;
            _secretAccessKey = secretAccessKey;
        }

        /// <summary>
        /// With a ServiceUrl the SDK sends requests to that address and puts the bucket in the path
        /// instead of the host name.
        /// </summary>
        private AmazonS3Client CreateS3Client()
        {
            if (string.IsNullOrEmpty(ServiceUrl))
            {
                return new AmazonS3Client(_accessKeyId, _secretAccessKey, DEFAULT_REGION);
            }
            return new AmazonS3Client(_accessKeyId, _secretAccessKey, new AmazonS3Config { ServiceURL = ServiceUrl, ForcePathStyle = true });
        }

        public ListObjectsResponse ListObjects(string amazonDir)
        {
            return ListObjects(amazonDir, null);
        }

        /// <summary>
        /// Returns one page only. A null fromMarker starts at the first key under the prefix;
        /// callers page by passing the response's NextMarker until IsTruncated is false.
        /// </summary>
        public ListObjectsResponse ListObjects(string amazonDir, string fromMarker)
        {
            ListObjectsResponse response = null;
            try
            {
                using (var client = CreateS3Client())
                {
                    var request = new ListObjectsRequest
                    {
                        BucketName = BucketName,
                        Prefix = amazonDir,
                        Marker = fromMarker
                    };
                    response = client.ListObjects(request);
                }
            }
            catch
            {
                // The backup receives the same prefix and marker, so a marker from a page returned
                // by one bucket is sent to the other bucket.
                if (BackupAS3Client == null)
                {
                    throw;
                }
                response = BackupAS3Client.ListObjects(amazonDir, fromMarker);
            }
            return response;
        }

        public ListVersionsResponse ListVersions(string amazonDir)
        {
            return ListVersions(amazonDir, null, null);
        }

        /// <summary>
        /// Returns one page of versions under the prefix. Both markers null start at the beginning;
        /// the next page needs NextKeyMarker and NextVersionIdMarker passed together.
        /// </summary>
        public ListVersionsResponse ListVersions(string amazonDir, string fromMarker, string fromVersionMarker)
        {
            ListVersionsResponse response = null;
            try
            {
                using (var client = CreateS3Client())
                {
                    var request = new ListVersionsRequest
                    {
                        BucketName = BucketName,
                        Prefix = amazonDir,
                        KeyMarker = fromMarker,
                        VersionIdMarker = fromVersionMarker
                    };
                    response = client.ListVersions(request);
                }
            }
            catch
            {
                if (BackupAS3Client == null)
                {
                    throw;
                }
                response = BackupAS3Client.ListVersions(amazonDir, fromMarker, fromVersionMarker);
            }
            return response;
        }

        public PutObjectResponse UploadFile(string amazonDir, string filePath)
        {
            // The object name is the local file name without its directory, so "C:\\tmp\\x.bin" is
            // stored as "dir/x.bin".
            return UploadFile(amazonDir, Path.GetFileName(filePath), filePath);
        }

        public PutObjectResponse UploadFile(string amazonDir, string amazonFileName, string filePath)
        {
            PutObjectResponse response = null;
            try
            {
                using (var client = CreateS3Client())
                {
                    // Example: dir "d/settings" and name "x.bin" give key "d/settings/x.bin"; an
                    // empty dir gives "/x.bin".
                    var request = new PutObjectRequest
                    {
                        BucketName = BucketName,
                        ContentType = "application/octet-stream",
                        Key = string.Format("{0}{1}{2}", amazonDir, AmazonDirSeparator, amazonFileName),
                        FilePath = filePath
                    };
                    if (PutObjectProgressEvent != null)
                    {
                        // Subscribing on the request, which is created anew on each call, means a
                        // handler is attached once per upload and never accumulates.
                        request.StreamTransferProgress += PutObjectProgressEvent;
                    }
                    response = client.PutObject(request);
                }
            }
            catch
            {
                if (BackupAS3Client == null)
                {
                    throw;
                }
                // The backup reads the file again from disk, so the file must still exist when the
                // primary upload fails.
                response = BackupAS3Client.UploadFile(amazonDir, amazonFileName, filePath);
            }
            return response;
        }

        public PutObjectResponse UploadStream(string amazonDir, string amazonFileName, Stream stream)
        {
            PutObjectResponse response = null;
            try
            {
                using (var client = CreateS3Client())
                {
                    var request = new PutObjectRequest
                    {
                        BucketName = BucketName,
                        ContentType = "application/octet-stream",
                        Key = string.Format("{0}{1}{2}", amazonDir, AmazonDirSeparator, amazonFileName),
                        InputStream = stream,
                        // Left open, so that the backup below can send it again (each upload reads
                        // it from its start).
                        AutoCloseStream = false
                    };
                    WriteLog("UploadStream() request.Key", request.Key);
                    if (PutObjectProgressEvent != null)
                    {
                        request.StreamTransferProgress += PutObjectProgressEvent;
                    }
                    response = client.PutObject(request);
                }
            }
            catch
            {
                if (BackupAS3Client == null)
                {
                    throw;
                }
                // This works only because the primary request left the stream open.
                response = BackupAS3Client.UploadStream(amazonDir, amazonFileName, stream);
            }
            return response;
        }

        public GetObjectResponse DownloadFile(string amazonFilePath, string fileDir)
        {
            return DownloadFile(amazonFilePath, fileDir, GetFileNameFromKey(amazonFilePath));
        }

        /// <summary>
        /// Downloads into fileDir/fileName. FileMode.Create overwrites an existing file, and the
        /// directory must already exist. The returned response's stream has already been read to
        /// the end.
        /// </summary>
        public GetObjectResponse DownloadFile(string amazonFilePath, string fileDir, string fileName)
        {
            var response = DownloadFile(amazonFilePath);
            using (FileStream file = new FileStream(Path.Combine(fileDir, fileName), FileMode.Create))
            {
                response.ResponseStream.CopyTo(file);
            }
            return response;
        }

        public GetObjectResponse DownloadFile(string amazonFilePath)
        {
            return DownloadFileVersion(amazonFilePath, null);
        }

        public GetObjectResponse DownloadFileVersion(string amazonFilePath, string version, string fileDir, string fileName)
        {
            var response = DownloadFileVersion(amazonFilePath, version);
            using (FileStream file = new FileStream(Path.Combine(fileDir, fileName), FileMode.Create))
            {
                response.ResponseStream.CopyTo(file);
            }
            return response;
        }

        /// <summary>
        /// A null version fetches the object's current version. The response is returned with its
        /// ResponseStream unread; the caller reads it and disposes the response.
        /// </summary>
        public GetObjectResponse DownloadFileVersion(string amazonFilePath, string version)
        {
            GetObjectResponse response;
            try
            {
                using (var client = CreateS3Client())
                {
                    var request = new GetObjectRequest
                    {
                        BucketName = BucketName,
                        Key = amazonFilePath,
                        VersionId = version
                    };
                    response = client.GetObject(request);
                    if (WriteObjectProgressEvent != null)
                    {
                        response.WriteObjectProgressEvent += WriteObjectProgressEvent;
                    }
                }
            }
            catch
            {
                if (BackupAS3Client == null)
                {
                    throw;
                }
                response = BackupAS3Client.DownloadFileVersion(amazonFilePath, version);
            }
            return response;
        }

        /// <summary>
        /// Tags the entry with the runtime type name, so a subclass would log under its own name.
        /// </summary>
        public void WriteLog(params object[] objParams)
        {
            Constants.LogUtils.WriteLog(GetType().Name, objParams);
        }
    }
}

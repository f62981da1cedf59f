/*
 * Downloads a web categories object from an AS3 storage bucket, either into memory or to a file on
 * disk. The constructor reads credentials and the bucket name from configuration, passes them
 * through Utils.Unprotect, and builds one AS3Client that every download reuses. The parameterless
 * overloads use the configured AS3Path as the key, leave Version unset, and delegate to the DataId
 * overloads.
 */
using System;
using System.IO;
using Dorsavan.Configuration;
using Dorsavan.Configuration.Provider;

namespace Dorsavan.Cloud
{
    public class WebCategoriesClient
    {
        IConfigurationProvider _configuration;

        AS3Client _as3Client;

        public WebCategoriesClient(IConfigurationProvider configuration)
        {
            _configuration = configuration;

            string key = Utils.Unprotect(_configuration.Configuration.Cloud.AS3Key.GetValue());
            string secretKey = Utils.Unprotect(_configuration.Configuration.Cloud.AS3SecretKey.GetValue());
            string bucket = Utils.Unprotect(_configuration.Configuration.WebCategories.AS3Bucket.GetValue());

            _as3Client = CreateAS3Client(key, secretKey, bucket);
        }

        AS3Client CreateAS3Client(string key, string secretKey, string bucket)
        {
            // Unlike the key, secret and bucket, the service URL is used as read, without
            // Unprotect.
            return new AS3Client(key, secretKey)
            {
                BucketName = bucket,
                ServiceUrl = _configuration.Configuration.Cloud.AS3ServiceUrl.GetValue()
            };
        }

        public byte[] GetWebCategories()
        {
            return GetWebCategories(new CloudClient.DataId()
            {
                Key = _configuration.Configuration.WebCategories.AS3Path.GetValue(),
            });
        }

        public byte[] GetWebCategories(CloudClient.DataId remoteId)
        {
            // With no client, an empty array is returned instead of attempting a download.
            if (_as3Client == null)
                return new byte[] { };
            using (var response = _as3Client.DownloadFileVersion(remoteId.Key, remoteId.Version))
            {
                using (var memStream = new MemoryStream())
                {
                    // The whole object is buffered in memory before being returned as a single
                    // array.
                    response.ResponseStream.CopyTo(memStream);
                    return memStream.ToArray();
                }
            }
        }

        public bool GetWebCategories(string filePath)
        {
            return GetWebCategories(new CloudClient.DataId()
            {
                Key = _configuration.Configuration.WebCategories.AS3Path.GetValue(),
            }, filePath);
        }

        public bool GetWebCategories(CloudClient.DataId remoteId, string filePath)
        {
            if (_as3Client == null)
                return false;
            // The client writes straight to this directory under this file name.
            string destPath = Path.GetDirectoryName(filePath);
            string fileName = Path.GetFileName(filePath);
            using (var response = _as3Client.DownloadFileVersion(remoteId.Key, remoteId.Version, destPath, fileName))
            {
            }
            // True means only that the download call returned; the response is not inspected.
            return true;
        }
    }
}

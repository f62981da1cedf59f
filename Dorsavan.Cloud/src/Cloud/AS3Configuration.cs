using Dorsavan.Configuration.Provider;
using Dorsavan.Configuration.Security;
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using Dorsavan.Configuration;

namespace Dorsavan.Cloud
{
    /// <summary>
    /// Manages Amazon S3 specific configuration mainly used for generating its bucket name
    /// </summary>
    public class AS3Configuration
    {
        /// <summary>
        /// root path of the bucket where all the files will be uploaded
        /// </summary>
        private const string ROOT_PATH = "optimuser_";

        public enum Bucket
        {
            Logs,
            Settings,
            WebCategories
        }

        private IConfigurationProvider _configuration;

        /// <summary>
        /// class constructor
        /// </summary>
        /// <param name="configuration">current Dorsavan configuration instance</param>
        public AS3Configuration(IConfigurationProvider configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Generates dir bucket path
        /// </summary>
        /// <returns>bucket dir path</returns>
        public string GetDirPath()
        {
            PasswordManager passwordManager = new PasswordManager(_configuration);
            // The hash is disposed at the end of this block, so its Data is only read inside it.
            using (var passwordHash = passwordManager.GetPasswordHash())
            {
                string groupCode = _configuration.Local.Common.GroupCode.GetValue();

                // generate hash
                string hash = HashString(groupCode, passwordHash.Data);
                // replace every char but letters, numbers and _-.@ with _
                return ROOT_PATH + SanitizeString(hash);
            }
        }

        /// <summary>
        /// Returns bucket by bucket type
        /// </summary>
        /// <param name="bucket">bucket type</param>
        /// <returns>bucket name</returns>
        public string GetBucket(Bucket bucket)
        {
            string bucketName = null;
            switch (bucket)
            {
                case Bucket.Settings:
                    bucketName = _configuration.Configuration.Cloud.AS3SettingsBucket.GetValue();
                    break;
                case Bucket.Logs:
                // Logs and web categories share one bucket. Only settings has its own.
                case Bucket.WebCategories:
                default:
                    bucketName = _configuration.Configuration.Cloud.AS3Bucket.GetValue();
                    break;
            }

            // if not specified
            if (String.IsNullOrEmpty(bucketName))
            {
                // An unset value returns null and is not unprotected.
                return null;
            }

            return Utils.Unprotect(bucketName);
        }

        /// <summary>
        /// Generates hash for string
        /// </summary>
        private string HashString(string key, byte[] data)
        {
            // Encoding.Default is the machine's ANSI code page, so a non-ASCII group code can give
            // a different key, and a different folder, on another machine.
            byte[] keyBytes = Encoding.Default.GetBytes(key);
            byte[] ret;
            // The group code is the HMAC key and the password hash is the message.
            using (var provider = new System.Security.Cryptography.HMACSHA256(keyBytes))
            {
                ret = provider.ComputeHash(data, 0, data.Length);
            }

            // The 32 HMAC-SHA256 bytes give 44 Base64 characters, the last one '=', so the folder
            // name is ROOT_PATH plus 44 characters.
            return Convert.ToBase64String(ret);
        }

        /// <summary>
        /// Sanitizes string by replacing every char but letters, numbers and _-.@ with _ character
        /// </summary>
        /// <param name="str">string to be sanitized</param>
        /// <returns>sanitized string</returns>
        private string SanitizeString(string str)
        {
            // allowed chars in keys
            string allowedChars = "0123456789abcdefghijklmnopqrstuvwxyz_-.@";

            StringBuilder res = new StringBuilder();

            for (int x = 0; x < str.Length; x++)
            {
                // Only the test is lowercased. The original character is appended, so uppercase
                // letters are kept and the output is as long as the input. Base64 '+', '/' and '='
                // all become '_'.
                if (allowedChars.Contains(str.ToLower()[x]))
                {
                    res.Append(str[x]);
                }
                else
                {
                    res.Append("_");
                }
            }

            return res.ToString();
        }
    }
}

using System;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using Dorsavan.Configuration.Provider;

namespace Dorsavan.Configuration.Security
{
    /// <summary>
    /// Keeps the user password only as its SHA-256 hash (Base64 in local.common.unibase), checks a
    /// password against it, and gives the data-encryption password
    /// (configuration.common.dataPassword).
    /// </summary>
    public class PasswordManager
    {
        private IConfigurationProvider _configuration;

        public PasswordManager()
            : this(new ConfigurationProvider())
        {
        }

        public PasswordManager(IConfigurationProvider configuration)
        {
            _configuration = configuration;
        }

        public bool IsPasswordSet()
        {
            // An empty stored value counts as no password.
            return !string.IsNullOrEmpty(_configuration.Local.Common.Unibase.GetValue());
        }

        public void SaveUserPassword(SecureString password)
        {
            // The hash is disposed as soon as it is stored.
            using (SensitiveByteArray hash = ComputeHash(password))
            {
                SavePasswordHash(hash);
            }
        }

        public bool IsPasswordValid(SecureString password)
        {
            // Without a stored hash every password is rejected, so GetPasswordHash is never
            // reached and never throws here.
            if (!IsPasswordSet())
            {
                return false;
            }
            using (SensitiveByteArray stored = GetPasswordHash())
            using (SensitiveByteArray hash = ComputeHash(password))
            {
                // Both lengths and every byte must agree.
                return stored.Data.SequenceEqual(hash.Data);
            }
        }

        public void SavePasswordHash(SensitiveByteArray hash)
        {
            _configuration.Local.Common.Unibase.SetValue(hash.ToProtectedString());
        }

        /// <exception cref="PasswordNotFoundException">No password is set.</exception>
        public SensitiveByteArray GetPasswordHash()
        {
            string stored = _configuration.Local.Common.Unibase.GetValue();
            if (string.IsNullOrEmpty(stored))
            {
                throw new PasswordNotFoundException("The user password is not set.");
            }
            // This must stay the inverse of ToProtectedString in SavePasswordHash, or saved hashes
            // can no longer be read.
            return SensitiveByteArray.FromProtectedString(stored);
        }

        /// <exception cref="PasswordNotFoundException">No data password is set.</exception>
        public SecureString GetDataPassword()
        {
            string stored = _configuration.Configuration.Common.DataPassword.GetValue();
            if (string.IsNullOrEmpty(stored))
            {
                throw new PasswordNotFoundException("The data password is not set.");
            }
            // Copied one char at a time and made read-only. The caller owns the result and
            // disposes it.
            SecureString password = new SecureString();
            foreach (char c in stored)
            {
                password.AppendChar(c);
            }
            password.MakeReadOnly();
            return password;
        }

        private static SensitiveByteArray ComputeHash(SecureString password)
        {
            // Saved hashes depend on the bytes GetByteArray returns. Changing that encoding makes
            // every saved password fail.
            using (SensitiveByteArray bytes = password.GetByteArray())
            using (SHA256 sha256 = SHA256.Create())
            {
                return new SensitiveByteArray(sha256.ComputeHash(bytes.Data));
            }
        }
    }
}

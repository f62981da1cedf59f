using System.IO;
using System.IO.Compression;
using System.Security;
using System.Security.Cryptography;
using Dorsavan.Configuration.Security;
using Dorsavan.Constants;

namespace Dorsavan.Utils
{
    /// <summary>
    /// The form of the setting files sent over the network: a random salt and IV, then the data
    /// gzipped and AES-encrypted with the key SHA-256(salt + password).
    /// </summary>
    public static class NetUtils
    {
        public static void DataToNetSequence(Stream source, Stream target, SecureString password)
        {
            byte[] head = new byte[Common.ENCRYPTION_SALTSIZE + Common.ENCRYPTION_BLOCKSIZE];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(head);
            }
            target.Write(head, 0, head.Length);
            using (var aes = CreateAes(password, head))
            using (var crypto = new CryptoStream(target, aes.CreateEncryptor(), CryptoStreamMode.Write, true))
            using (var gzip = new GZipStream(crypto, CompressionMode.Compress))
            {
                source.CopyTo(gzip);
            }
        }

        public static void DataFromNetSequence(Stream source, Stream target, SecureString password)
        {
            byte[] head = new byte[Common.ENCRYPTION_SALTSIZE + Common.ENCRYPTION_BLOCKSIZE];
            if (source.Read(head, 0, head.Length) != head.Length)
            {
                throw new InvalidDataException("The data are too short.");
            }
            using (var aes = CreateAes(password, head))
            using (var crypto = new CryptoStream(source, aes.CreateDecryptor(), CryptoStreamMode.Read, true))
            using (var gzip = new GZipStream(crypto, CompressionMode.Decompress))
            {
                gzip.CopyTo(target);
            }
        }

        private static Aes CreateAes(SecureString password, byte[] head)
        {
            byte[] salt = new byte[Common.ENCRYPTION_SALTSIZE];
            byte[] iv = new byte[Common.ENCRYPTION_BLOCKSIZE];
            System.Array.Copy(head, 0, salt, 0, salt.Length);
            System.Array.Copy(head, salt.Length, iv, 0, iv.Length);
            using (SensitiveByteArray passwordBytes = password.GetByteArray())
            using (var sha256 = SHA256.Create())
            {
                Aes aes = Aes.Create();
                aes.Key = sha256.ComputeHash(Constants.Utils.ConcatArrays(salt, passwordBytes.Data));
                aes.IV = iv;
                return aes;
            }
        }
    }
}

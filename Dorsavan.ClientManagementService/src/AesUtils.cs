/*
 * Converts text to Base64 ciphertext and back with Rijndael in CBC mode, using a key derived from
 * a password by PasswordDeriveBytes. The two-argument overloads fix the salt, IV, hash, iteration
 * count and key size, then forward to the full overloads. Text encrypted by the short Encrypt
 * therefore decrypts with the short Decrypt and the same password. Each full overload derives the
 * key and runs the transform through a CryptoStream over a MemoryStream. It then clears the
 * algorithm object.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Dorsavan.ClientManagementService {
    public static class AesUtils {
        public static string Encrypt(string plainText, string password) {
            // The IV string is 16 ASCII characters, giving the 16 bytes a 128-bit Rijndael block
            // needs. Decrypt repeats these values, and both sets must stay equal for round trips
            // to work.
            string salt = "salt", initialVector = "iv-4567890123456", hashAlgorithm = "SHA1";
            // keySize is in bits: 256 / 8 asks the derivation for a 32-byte key.
            int passwordIterations = 2, keySize = 256;

            return Encrypt(plainText, password,
                salt, hashAlgorithm, passwordIterations, initialVector, keySize);
        }

        public static string Encrypt(
                string plainText,
                string password,
                string salt,
                string hashAlgorithm,
                int passwordIterations,
                string initialVector,
                int keySize) {
            // Null or empty input returns an empty string without touching the cipher. Decrypt has
            // no matching check.
            if (string.IsNullOrEmpty(plainText)) {
                return "";
            }

            // 初期化ベクトル
            byte[] vectorBytes = Encoding.ASCII.GetBytes(initialVector);
            // ソルト
            byte[] saltValueBytes = Encoding.ASCII.GetBytes(salt);
            // プレーンテキスト
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            // パスワードからバイトを取得
            PasswordDeriveBytes derivedBytes = new PasswordDeriveBytes(
                password, saltValueBytes, hashAlgorithm, passwordIterations);
            // The key length must be one Rijndael accepts (16, 24 or 32 bytes), or CreateEncryptor
            // throws.
            byte[] keyBytes = derivedBytes.GetBytes(keySize / 8);

            using (RijndaelManaged symmetricKey = new RijndaelManaged()) {
                symmetricKey.Mode = CipherMode.CBC;
                byte[] cipherTextBytes = null;

                using (ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, vectorBytes)) {
                    using (MemoryStream memoryStream = new MemoryStream()) {
                        using (CryptoStream cryptoStream = new CryptoStream(
                                memoryStream, encryptor, CryptoStreamMode.Write)) {
                            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                            // FlushFinalBlock writes the padded last block, so it must run before
                            // ToArray or that block is missing.
                            cryptoStream.FlushFinalBlock();
                            cipherTextBytes = memoryStream.ToArray();
                        }
                    }
                }
                symmetricKey.Clear();

                // Example: 5 UTF-8 bytes pad to one 16-byte block, which becomes 24 Base64
                // characters.
                return Convert.ToBase64String(cipherTextBytes);
            }
        }

        public static string Decrypt(string cipherText, string password) {
            string salt = "salt", initialVector = "iv-4567890123456", hashAlgorithm = "SHA1";
            int passwordIterations = 2, keySize = 256;

            return Decrypt(cipherText, password,
                salt, hashAlgorithm, passwordIterations, initialVector, keySize);
        }

        /// <summary>
        /// Throws FormatException when cipherText is not Base64. A password, salt, IV or key size
        /// differing from the encrypting call gives an exception or wrong text.
        /// </summary>
        public static string Decrypt(
                string cipherText,
                string password,
                string salt,
                string hashAlgorithm,
                int passwordIterations,
                string initialVector,
                int keySize) {
            // 初期化ベクトル
            byte[] vectorBytes = Encoding.ASCII.GetBytes(initialVector);

            // ソルト
            byte[] saltValueBytes = Encoding.ASCII.GetBytes(salt);

            // 暗号文
            byte[] cipherTextBytes = Convert.FromBase64String(cipherText);

            // パスワードからバイトを取得
            PasswordDeriveBytes derivedBytes = new PasswordDeriveBytes(
                password, saltValueBytes, hashAlgorithm, passwordIterations);
            byte[] keyBytes = derivedBytes.GetBytes(keySize / 8);

            using (RijndaelManaged symmetricKey = new RijndaelManaged()) {
                symmetricKey.Mode = CipherMode.CBC;
                // With the default PKCS7 padding the plaintext is never longer than the
                // ciphertext, so this buffer is large enough; byteCount marks how much of it holds
                // text.
                byte[] plainTextBytes = new byte[cipherTextBytes.Length];
                int byteCount = 0;

                try {
                    using (ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, vectorBytes)) {
                        using (MemoryStream memoryStream = new MemoryStream(cipherTextBytes)) {
                            using (CryptoStream cryptoStream = new CryptoStream(
                                    memoryStream, decryptor, CryptoStreamMode.Read)) {
                                byteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
                            }
                        }
                    }
                } finally {
                    // Runs even when decryption throws, so the algorithm object is cleared on both
                    // paths.
                    symmetricKey.Clear();
                }
                // Only the first byteCount bytes are decoded, dropping the unused tail of the
                // buffer.
                return Encoding.UTF8.GetString(plainTextBytes, 0, byteCount);
            }
        }
    }
}

/*
 * Provides the cryptographic helpers that the communication helper relies on: hex formatting, RSA
 * with OAEP padding, password-based symmetric encryption, and SHA-256 hashing with base64 output.
 * All are static and keep no state between calls, and the hash helper logs through this class's
 * WriteLog.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using Dorsavan.Constants;

namespace Dorsavan.ClientManagementServiceCommunicationHelper
{
  public static class Security
  {
    #region Method
    /// <summary>
    /// Tags log entries with "Security"; Hash uses it.
    /// </summary>
    public static void WriteLog(params object[] objParams)
    {
      LogUtils.WriteLog("Security", objParams);
    }
    #endregion

    #region Methods
    /// <summary>
    /// Formats each byte as two uppercase hex digits, high nibble first. Example: 0x3C gives "3C",
    /// because 0x3C &gt;&gt; 4 is 3 and 0x3C &amp; 0xF is 12, which indexes 'C'.
    /// </summary>
    public static string ByteArrayToHexString(byte[] Bytes)
    {
      StringBuilder Result = new StringBuilder(Bytes.Length * 2);
      string HexAlphabet = "0123456789ABCDEF";

      foreach (byte B in Bytes)
      {
        Result.Append(HexAlphabet[B >> 4]);
        Result.Append(HexAlphabet[B & 0xF]);
      }

      return Result.ToString();
    }
    #endregion

    #region RSA
    /// <summary>
    /// Provides functionality for public/private key RSA encryption.
    /// </summary>
    public static class RSA
    {
      /// <summary>
      /// The true argument selects OAEP padding, so decryption must use the matching private key
      /// with OAEP as well.
      /// </summary>
      public static string EncryptStringToStringB64(string plainText, System.Security.Cryptography.AsymmetricAlgorithm publicKey)
      {
        byte[] plainData = Encoding.UTF8.GetBytes(plainText);
        byte[] encryptedData = (publicKey as RSACryptoServiceProvider).Encrypt(plainData, true);
        return Convert.ToBase64String(encryptedData);
      }

      /// <summary>
      /// Encrypts raw bytes directly; NewComunicationSecurity uses this to send its random password
      /// bytes.
      /// </summary>
      public static string EncryptStringToStringB64(byte[] plainData, System.Security.Cryptography.AsymmetricAlgorithm publicKey)
      {
        byte[] encryptedData = (publicKey as RSACryptoServiceProvider).Encrypt(plainData, true);
        return Convert.ToBase64String(encryptedData);
      }

      public static string DecryptStringB64ToString(string encryptedTextB64, System.Security.Cryptography.AsymmetricAlgorithm privateKey)
      {
        byte[] encryptedData = Convert.FromBase64String(encryptedTextB64);
        byte[] decryptedData = (privateKey as RSACryptoServiceProvider).Decrypt(encryptedData, true);
        return Encoding.UTF8.GetString(decryptedData);
      }
      /// <summary>
      /// Loads the key from its XML form into a temporary provider, which is disposed after
      /// encrypting.
      /// </summary>
      public static string EncryptStringToStringB64(string plainText, string publicKeyXmlString)
      {
        using (var publicKey = new RSACryptoServiceProvider())
        {
          publicKey.FromXmlString(publicKeyXmlString);
          return EncryptStringToStringB64(plainText, publicKey);
        }
      }

      public static string DecryptStringB64ToString(string encryptedTextB64, string privateKeyXmlString)
      {
        using (var privateKey = new RSACryptoServiceProvider())
        {
          privateKey.FromXmlString(privateKeyXmlString);
          return DecryptStringB64ToString(encryptedTextB64, privateKey);
        }
      }
    }
    #endregion RSA

    #region AES
    public static class AES
    {
      /// <summary>
      /// Derives key and IV from the password and salt with PBKDF2, encrypts the UTF-8 text and
      /// returns base64. The derivation is deterministic, so decrypting with the same algorithm
      /// type, password and salt reproduces the same key and IV.
      /// </summary>
      public static string EncryptStringToStringB64<T>(string value, string password, string salt)
        where T : SymmetricAlgorithm, new()
      {
        var derivedBytes = new Rfc2898DeriveBytes(password, Encoding.UTF8.GetBytes(salt));
        using (SymmetricAlgorithm algorithm = new T())
        {
          // Key and IV come from one derivation stream in order. With RijndaelManaged defaults,
          // that is the first 32 bytes (a 256-bit key) and then the next 16 bytes (a 128-bit
          // block).
          var keyBytes = derivedBytes.GetBytes(algorithm.KeySize >> 3);
          var ivBytes = derivedBytes.GetBytes(algorithm.BlockSize >> 3);

          using (var encryptor = algorithm.CreateEncryptor(keyBytes, ivBytes))
          using (var memStream = new MemoryStream())
          {
            // The writer and crypto stream are closed before memStream is read, so the final
            // padded block is flushed into it first.
            using (var cStream = new CryptoStream(memStream, encryptor, CryptoStreamMode.Write))
            using (var swEncryptor = new StreamWriter(cStream, Encoding.UTF8))
            {
              swEncryptor.Write(value);
            }

            return Convert.ToBase64String(memStream.ToArray());
          }
        }
      }

      /// <summary>
      /// Reverses EncryptStringToStringB64; a different password, salt or algorithm type gives a
      /// different key and IV, so the text will not be recovered.
      /// </summary>
      public static string DecryptStringB64ToString<T>(string text, string password, string salt)
        where T : SymmetricAlgorithm, new()
      {
        var derivedBytes = new Rfc2898DeriveBytes(password, Encoding.UTF8.GetBytes(salt));
        using (SymmetricAlgorithm algorithm = new T())
        {
          var keyBytes = derivedBytes.GetBytes(algorithm.KeySize >> 3);
          var ivBytes = derivedBytes.GetBytes(algorithm.BlockSize >> 3);

          using (var decryptor = algorithm.CreateDecryptor(keyBytes, ivBytes))
          using (var memStream = new MemoryStream(Convert.FromBase64String(text)))
          using (var cStream = new CryptoStream(memStream, decryptor, CryptoStreamMode.Read))
          using (var srDecryptor = new StreamReader(cStream, Encoding.UTF8))
          {
            return srDecryptor.ReadToEnd();
          }
        }
      }
    }
    #endregion AES

    #region HASH
    public static class Hash
    {
      /// <summary>
      /// Hashes the UTF-8 bytes with SHA-256 and returns the 32-byte digest as base64 (44
      /// characters), logging both its hex and base64 forms.
      /// </summary>
      public static string SHA256StringToStringB64(string text)
      {
        string result = null;
        var textB = Encoding.UTF8.GetBytes(text);
        var sha = new SHA256Managed();
        var textHash = sha.ComputeHash(textB);
        WriteLog(ByteArrayToHexString(textHash)); 
       
        result = Convert.ToBase64String(textHash);
        WriteLog(result);
        return result;
      }
    }
    #endregion
  }
}

using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Dorsavan.ClientManagementService {
    /// <summary>
    /// Both finders search LocalMachine\My and return the first match, or null when nothing
    /// matches. A null or empty argument throws ArgumentException.
    /// </summary>
    public class CertificateUtils {
        /// <summary>
        /// キーコンテナから証明書を検索して返却する、見つからなければnullを返却する
        /// </summary>
        /// <param name="certificateName"></param>
        /// <returns></returns>
        public static X509Certificate2 FindCertificateByName(string certificateName) {
            if (String.IsNullOrEmpty(certificateName)) {
                throw new ArgumentException("certificateName");
            }

            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            try {
                //証明書ストアを開く
                store.Open(OpenFlags.ReadOnly);
                X509Certificate2Collection collection = store.Certificates;
                foreach (X509Certificate2 cert in collection) {
                    //名前てチェックする（パフォーマンス的にはThumbprint指定のほうがいい）
                    if (cert.SubjectName.Name == certificateName) {
                        return cert;
                    }
                }
                //みつからなかったらnullを返す
                return null;
            } finally {
                // Close runs on both the match and no-match paths.
                store.Close();
            }
        }

        /// <summary>
        /// キーコンテナから証明書を検索して返却する、見つからなければnullを返却する
        /// </summary>
        /// <param name="thumbprint"></param>
        /// <returns></returns>
        public static X509Certificate2 FindCertificateByThumbprint(string thumbprint) {
            if (String.IsNullOrEmpty(thumbprint)) {
                throw new ArgumentException("thumbprint");
            }

            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            try {
                //証明書ストアを開く
                store.Open(OpenFlags.ReadOnly);
                X509Certificate2Collection collection = store.Certificates;
                foreach (X509Certificate2 cert in collection) {
                    //大文字小文字気にせずチェックする
                    if (cert.Thumbprint.ToLower() == thumbprint.ToLower()) {
                        return cert;
                    }
                }
                //みつからなかったらnullを返す
                return null;
            } finally {
                store.Close();
            }
        }

        /// <summary>
        /// 公開鍵を使ってデータを暗号化する
        /// </summary>
        /// <param name="plainText"></param>
        /// <param name="certificate"></param>
        /// <returns></returns>
        public static string Encrypt(string plainText, X509Certificate2 certificate) {
            //byteを文字列にする前に暗号処理を
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            // OAEP with SHA-1 limits input to the key size in bytes minus 42, so a 2048-bit key
            // accepts at most 214 bytes. A certificate without an RSA key makes the cast in
            // EncryptCore throw.
            byte[] encrypt = EncryptCore(plainTextBytes, certificate);

            //暗号化したものを文字列にして返却
            return Convert.ToBase64String(encrypt);
        }

        /// <summary>
        /// 秘密鍵を使ってデータを復号化する
        /// </summary>
        /// <param name="cipherText"></param>
        /// <param name="certificate"></param>
        /// <returns></returns>
        public static string Decrypt(string cipherText, X509Certificate2 certificate) {
            //文字列からbyteに変換して復号化処理へ
            byte[] cipherTextBytes = Convert.FromBase64String(cipherText);
            // The certificate must carry a private key. Without one PrivateKey is null and the
            // decrypt call fails.
            byte[] decrypt = DecryptCore(cipherTextBytes, certificate);

            //元にもどしたものを文字列にして返却
            return Encoding.UTF8.GetString(decrypt);
        }

        /// <summary>
        /// ソルトが付けられたKeyとIVの暗号化したものを返却する
        /// </summary>
        /// <param name="plainTextBase64"></param>
        /// <param name="certificate"></param>
        /// <returns></returns>
        public static string EncryptBase64(string plainTextBase64, X509Certificate2 certificate) {
            // The decoded bytes are encrypted, not the Base64 text, so the input must be valid
            // Base64 and its decoded length must fit the OAEP limit.
            byte[] plainTextBase64Byte = Convert.FromBase64String(plainTextBase64);

            //数値情報を暗号化する
            byte[] encrypt = EncryptCore(plainTextBase64Byte, certificate);

            return Convert.ToBase64String(encrypt);
        }

        /// <summary>
        /// ソルトが付けられているKeyとIVの文字列を受け取り、ソルトを剥がしたものを返却する
        /// </summary>
        /// <param name="cipherText"></param>
        /// <param name="certificate"></param>
        /// <returns></returns>
        public static string DecryptBase64(string cipherText, X509Certificate2 certificate) {
            //暗号化文字列から数値情報に変換
            byte[] cipherTextByte = Convert.FromBase64String(cipherText);

            //数値情報を復号化する
            byte[] decrypt = DecryptCore(cipherTextByte, certificate);

            // Re-encoding as Base64 lets DecryptBase64 return the same string that was passed to
            // EncryptBase64.
            return Convert.ToBase64String(decrypt);
        }

        /// <summary>
        /// 暗号化のコアの処理
        /// </summary>
        /// <param name="text"></param>
        /// <param name="certificate"></param>
        /// <returns></returns>
        private static byte[] EncryptCore(byte[] text, X509Certificate2 certificate) {
            //RSA取得
            // The certificate keeps this key for its later calls, so it is not disposed here.
            var rsa = (RSACryptoServiceProvider)certificate.PublicKey.Key;
            //公開鍵を使って暗号化する
            return rsa.Encrypt(text, true);
        }

        /// <summary>
        /// 復号化のコアの処理
        /// </summary>
        /// <param name="cipherText"></param>
        /// <param name="certificate"></param>
        /// <returns></returns>
        private static byte[] DecryptCore(byte[] cipherText, X509Certificate2 certificate) {
            //RSA取得
            // The certificate keeps this key for its later calls, so it is not disposed here.
            var rsa = (RSACryptoServiceProvider)certificate.PrivateKey;
            //プライベートキーを使って復号化する
            return rsa.Decrypt(cipherText, true);
        }
    }
}

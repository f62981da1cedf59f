using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Dorsavan.Configuration.Computer;
using Dorsavan.Configuration.Provider;
using Dorsavan.Constants;
using Dorsavan.FileSystem;
using CommunicationSecurity = Dorsavan.ClientManagementServiceCommunicationHelper.Security;

namespace Dorsavan.ClientManagementService
{
    /// <summary>
    /// The work behind WcfServer's operations. A failure throws; WcfServer answers it with Stat "1".
    /// </summary>
    public class WcfServerCore
    {
        /// <summary>
        /// The salt the workstations (005) encrypt a changed communication password with.
        /// </summary>
        private const string CHANGE_PASSWORD_SALT = "alpskaStolniSul";

        private IFileSystemProvider _fileSystem;
        private IConfigurationProvider _configuration;
        private IWorkstationCommunicationSecurityProvider _workstationPassword;

        public WcfServerCore(IFileSystemProvider fileSystemProvider, IConfigurationProvider configurationProvider, IWorkstationCommunicationSecurityProvider workstationPasswordProvider)
        {
            _fileSystem = fileSystemProvider;
            _configuration = configurationProvider;
            _workstationPassword = workstationPasswordProvider;
        }

        /// <summary>
        /// Opens the workstation's new secret, RSA-encrypted with the public key of the service's
        /// certificate (local.clientManagementService.communicationSecurityCert: the certificate
        /// with its private key, PKCS#12 in Base64), and keeps it as the workstation's password.
        /// Null means done.
        /// </summary>
        public string NewComunicationSecurityInternal(string encryptedSecret, Workstation workstation)
        {
            string certificate = _configuration.Local.ClientManagementService.CommunicationSecurityCert.GetValue();
            string secret = CertificateUtils.DecryptBase64(encryptedSecret, new X509Certificate2(Convert.FromBase64String(certificate)));

            _workstationPassword.Save(new WorkstationCommunicationSecurity { WorkstationCode = new Guid(workstation.WorkstationCode), Verification = secret });
            return null;
        }

        /// <summary>
        /// checkCode is SHA-256(time + old password), password the new one AES-encrypted with the
        /// old one; the time is the one the workstation sent (invariant culture).
        /// </summary>
        public void ChangeCommunicationSecurityInternal(Workstation workstation, DateTime time, string password, string checkCode)
        {
            Guid code = new Guid(workstation.WorkstationCode);
            string oldPassword = GetPassword(code);

            if (CommunicationSecurity.Hash.SHA256StringToStringB64(time.ToString(CultureInfo.InvariantCulture) + oldPassword) != checkCode)
            {
                throw new SecurityException("The check code of the workstation does not match.");
            }
            string newPassword = CommunicationSecurity.AES.DecryptStringB64ToString<RijndaelManaged>(password, oldPassword, CHANGE_PASSWORD_SALT);

            _workstationPassword.Save(new WorkstationCommunicationSecurity { WorkstationCode = code, Verification = newPassword });
        }

        /// <summary>
        /// The version of the service for a workstation that has set up its communication
        /// security; null for any other.
        /// </summary>
        public string CheckVersionInternal(string workstationCode)
        {
            if (_workstationPassword.GetPassword(new Guid(workstationCode)) == null)
            {
                return null;
            }
            return GetType().Assembly.GetName().Version.ToString();
        }

        public void StoreWaDataInternal(Workstation workstation, byte[] waDataPart, byte[] paramsBody, string integrity, int offset, int totalSize)
        {
            StoreData(_configuration.Local.ClientManagementService.WaDataPath.GetValue(), "wa", workstation, waDataPart, paramsBody, integrity, offset, totalSize);
        }

        public void StoreAppDataInternal(Workstation workstation, byte[] appDataPart, byte[] paramsBody, string integrity, int offset, int totalSize)
        {
            StoreData(_configuration.Local.ClientManagementService.AppDataPath.GetValue(), "app", workstation, appDataPart, paramsBody, integrity, offset, totalSize);
        }

        /// <summary>
        /// Reads a slice of the package MsiStoragePath\{packageCode}.msi.
        /// </summary>
        public GetMsiFileResult GetMsiFileInternal(Guid packageCode, int offset, int size)
        {
            string path = Path.Combine(_configuration.Local.ClientManagementService.MsiStoragePath.GetValue(), packageCode.ToString() + ".msi");
            using (FileStream file = File.OpenRead(path))
            {
                GetMsiFileResult result = new GetMsiFileResult { Offset = offset, TotalFileSize = (int)file.Length };
                result.MsiPart = new byte[Math.Max(0, Math.Min(size, file.Length - offset))];
                file.Position = offset;
                result.Size = file.Read(result.MsiPart, 0, result.MsiPart.Length);
                return result;
            }
        }

        public GetSettingResult GetSettingInternal(List<CategoryVersionParameter> categoryIdVersion)
        {
            return new ClientSettingXmlProvider(_fileSystem, _configuration).GetSetting(categoryIdVersion);
        }

        /// <summary>
        /// Checks the part's integrity value, then writes it at its offset into the workstation's
        /// file in the temp folder; with the last part the file moves into the data folder, where
        /// Data2Db imports it (as {workstation code}_{time}.xml).
        /// </summary>
        private void StoreData(string folder, string kind, Workstation workstation, byte[] part, byte[] paramsBody, string integrity, int offset, int totalSize)
        {
            Guid code = new Guid(workstation.WorkstationCode);
            byte[] password = Convert.FromBase64String(GetPassword(code));

            byte[] toHash = Constants.Utils.ConcatArrays<byte>(password, part, workstation.GetBytes(), paramsBody);
            using (var sha256 = SHA256.Create())
            {
                if (Convert.ToBase64String(sha256.ComputeHash(toHash)) != integrity)
                {
                    throw new SecurityException("The integrity value of the data does not match.");
                }
            }

            string partFolder = Path.Combine(Path.GetTempPath(), "Dorsavan.ClientManagementService");
            _fileSystem.CreateDirectory(partFolder);
            string partFile = Path.Combine(partFolder, code.ToString("N") + "." + kind + ".part");
            using (FileStream file = new FileStream(partFile, offset == 0 ? FileMode.Create : FileMode.Open, FileAccess.Write))
            {
                file.Position = offset;
                file.Write(part, 0, part.Length);
            }
            if (offset + part.Length >= totalSize)
            {
                _fileSystem.MoveFile(partFile, Path.Combine(folder, string.Format("{0}_{1:yyyyMMddHHmmssfff}.xml", code.ToString("N"), DateTime.Now)));
            }
        }

        private string GetPassword(Guid workstationCode)
        {
            string password = _workstationPassword.GetPassword(workstationCode);
            if (password == null)
            {
                throw new SecurityException("The workstation has no communication password; it calls NewComunicationSecurity first.");
            }
            return password;
        }
    }
}

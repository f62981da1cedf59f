/*
 * Keeps a per-machine installation record (a GUID, the first install date, the last licence number
 * entered and when it was entered) in the registry under HKLM. The record is serialized to XML,
 * encrypted with DPAPI in machine scope and written as one binary value named Data. Reading
 * reverses those steps, and the parameterless GetInstallInfo returns null when that value is
 * absent or cannot be read. Every registry path passes through PrepareFor32Bit, so a 64-bit
 * process uses the Wow6432Node copy.
 */
using System;
using System.Linq;
using Dorsavan.Configuration.Provider;
using System.IO;
using Microsoft.Win32;
using System.Xml.Serialization;
using System.Globalization;
using System.Security.Cryptography;

namespace Dorsavan.Installation
{
    /// <summary>
    /// Only the four public read/write properties without XmlIgnore are serialized; the string
    /// forms are derived from the DateTime ones, and XmlSerializer needs the public parameterless
    /// constructor.
    /// </summary>
    public class InstallInfo
    {
        /// <summary>
        /// Extra entropy given to both Protect and Unprotect; bytes protected with one sequence can
        /// only be unprotected with the same one, so changing it makes every stored record
        /// unreadable.
        /// </summary>
        private static readonly byte[] _salt = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        private const string g_wow6432ParentKeyPath = @"Software\";
        private const string g_wow6432KeySubPath = @"Wow6432Node\";

        #region public properties
        public Guid Guid { get; set; }

        [XmlIgnore]
        public string InstallID
        {
            get => this.Guid.ToString("N");
        }

        public DateTime FirstInstallDate { get; set; }

        [XmlIgnore]
        public string FirstInstallDateStr
        {
            get
            {
                return FirstInstallDate.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            set
            {
                // The invariant culture lets strings made by the getter round-trip on any locale;
                // a null or unparsable string throws, which also makes the string-taking
                // constructors throw.
                FirstInstallDate = DateTime.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public string LastLicenseNumber { get; set; }

        public DateTime EnterDate { get; set; }

        [XmlIgnore]
        public string EnterDateStr
        {
            get
            {
                return EnterDate.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            set
            {
                EnterDate = DateTime.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        #endregion

        /// <summary>
        /// XmlSerializer runs this constructor and then overwrites the fresh GUID and the
        /// DateTime.MinValue dates with the stored values.
        /// </summary>
        public InstallInfo() : this(Guid.NewGuid(), DateTime.MinValue, null, DateTime.MinValue) { }

        public InstallInfo(string installDateStr) : this(Guid.NewGuid(), installDateStr, String.Empty, installDateStr) { }
        public InstallInfo(string installDateStr, string licenceNumber, string enterDateStr) : this(Guid.NewGuid(), installDateStr, licenceNumber, enterDateStr) { }
        public InstallInfo(Guid guid, string installDateStr, string licenceNumber, string enterDateStr)
        {
            Guid = guid;
            FirstInstallDateStr = installDateStr;
            LastLicenseNumber = licenceNumber;
            EnterDateStr = enterDateStr;
        }

        public InstallInfo(Guid guid, DateTime installDate, string licenceNumber, DateTime enterDate)
        {
            Guid = guid;
            FirstInstallDate = installDate;
            LastLicenseNumber = licenceNumber;
            EnterDate = enterDate;
        }

        /// <summary>
        /// LocalMachine scope lets any account on this machine unprotect the result, but not
        /// another machine, so the record stays bound to the machine that wrote it.
        /// </summary>
        public byte[] ToProtectedData()
        {
            byte[] protectedData;

            using (MemoryStream ms = new MemoryStream())
            {
                XmlSerializer serializer = new XmlSerializer(typeof(InstallInfo));
                serializer.Serialize(ms, this);

                protectedData = ProtectedData.Protect(ms.ToArray(), _salt, DataProtectionScope.LocalMachine);
            }

            return protectedData;
        }

        /// <summary>
        /// Only a case-insensitively different number sets EnterDate to local time and rewrites the
        /// registry; any exception from that write is discarded, so the object keeps the new values
        /// even when they were not stored.
        /// </summary>
        public void UpdateLicense(string licenseNumber)
        {
            if (!String.Equals(this.LastLicenseNumber, licenseNumber, StringComparison.InvariantCultureIgnoreCase)) // // Last license has changed
            {
                this.LastLicenseNumber = licenseNumber;
                this.EnterDate = DateTime.Now;

                try
                {
                    InstallInfo.SetInstallInfo(this);
                }
                catch { }
            }
        }

        /// <summary>
        /// The defaults are used only when nothing is stored; defaultInstallDate fills both dates
        /// and must be in invariant-culture form. Errors from unprotecting or deserializing a
        /// stored value are not caught here.
        /// </summary>
        public static InstallInfo GetInstallInfo(string defaultLincenseNumber, string defaultInstallDate)
        {
            InstallInfo ii = GetInstallInfo();

            if (ii == null)
            {
                ii = new InstallInfo(defaultInstallDate, defaultLincenseNumber, defaultInstallDate);
            }

            return ii;
        }


        public static InstallInfo GetInstallInfo()
        {
            // With a null default, a missing key, a missing value or a failed read all yield null.
            byte[] protectedData = GetRegistryValue32<byte[]>(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\SSW", "Data", null);

            if (protectedData == null)
            {
                return null;
            }

            return GetInstallInfo(protectedData);
        }

        public static InstallInfo GetInstallInfo(byte[] protectedData)
        {
            // Unprotect throws CryptographicException if the bytes were altered or protected on
            // another machine, and Deserialize throws InvalidOperationException on XML that does
            // not match this type.
            byte[] data = ProtectedData.Unprotect(protectedData, _salt, DataProtectionScope.LocalMachine);

            using (MemoryStream ms = new MemoryStream(data))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(InstallInfo));

                InstallInfo ii = (InstallInfo)serializer.Deserialize(ms);
                return ii;
            }
        }

        public static void SetInstallInfo(InstallInfo ii)
        {
            byte[] protectedData = ii.ToProtectedData();

            SetRegistryValue32<byte[]>(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\SSW", "Data", protectedData);
        }

        /// <summary>
        /// Each access builds a new ConfigurationProvider and casts the item to
        /// AbstractItem&lt;bool&gt; before reading or writing it.
        /// </summary>
        public static bool IsInstallationInfoSent
        {
            get => ((AbstractItem<bool>)new ConfigurationProvider().Local.Setup.IsInstallationInformationSent).GetValue();
            set => ((AbstractItem<bool>)new ConfigurationProvider().Local.Setup.IsInstallationInformationSent).SetValue(value);
        }

        public static bool IsRegistered
        {
            get => ((AbstractItem<bool>)new ConfigurationProvider().Local.Setup.IsRegistered).GetValue();
            set => ((AbstractItem<bool>)new ConfigurationProvider().Local.Setup.IsRegistered).SetValue(value);
        }

        
        /// <summary>
        /// Nothing is caught here, so errors from opening the key or reading either value reach the
        /// caller. A missing value falls back to the same name with "-0" appended, unless the name
        /// already ends with it.
        /// </summary>
        private static T GetRegistryValue32<T>(RegistryKey rootKey, string subKey, string valueName)
        {
            subKey = PrepareFor32Bit(subKey);

            object value;

            using (RegistryKey key = rootKey.OpenSubKey(subKey))
            {
                 value = key.GetValue(valueName);

                if (value == null && !valueName.EndsWith("-0"))
                {
                    RegistryValueKind valueKind = key.GetValueKind(valueName + "-0");
                    value = key.GetValue(valueName + "-0");
                }
            }

            if (default(T) is bool) return ConvertToBool<T>(value);
            
            return (T)value;
        }

        /// <summary>
        /// A missing key returns the default; a missing value tries the "-0" variant with the same
        /// default. Any exception, including a failed cast to T, also returns the default.
        /// </summary>
        private static T GetRegistryValue32<T>(RegistryKey rootKey, string subKey, string valueName, T defaultValue)
        {
            subKey = PrepareFor32Bit(subKey);

            try
            {
                object value = defaultValue;

                using (RegistryKey key = rootKey.OpenSubKey(subKey))
                {
                    if (key != null)
                    {
                        value = key.GetValue(valueName);

                        if (value == null && !valueName.EndsWith("-0"))
                        {
                            value = key.GetValue(valueName + "-0", defaultValue);
                        }
                    }
                }

                if (defaultValue is bool) return ConvertToBool<T>(value);
                
                return (T)value;
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Strings parse as "True"/"False" ignoring case, and boxed ints map nonzero to true;
        /// anything else is unboxed as uint, so another type throws.
        /// </summary>
        private static T ConvertToBool<T>(object value)
        {
            return (value is string)
                    ? (T)((object)Convert.ToBoolean((string)value))
                    : ((value is int)
                        ? (T)((object)Convert.ToBoolean((int)value))
                        : (T)((object)Convert.ToBoolean((uint)value)));
        }

        /// <summary>
        /// CreateSubKey opens the key or creates it with any missing parents; SetValue picks the
        /// registry kind from the runtime type, so a byte[] is stored as binary.
        /// </summary>
        private static void SetRegistryValue32<T>(RegistryKey rootKey, string subKey, string valueName, T value)
        {
            subKey = PrepareFor32Bit(subKey);

            using (RegistryKey key = rootKey.CreateSubKey(subKey))
            {
                if (key == null)
                {
                    throw new IOException(
                        string.Format("Registry key creation failed: {0}\\{1}",
                                    rootKey.Name,
                                    subKey)
                        );
                }

                key.SetValue(valueName, value);
            }
        }
        
        /// <summary>
        /// In a 64-bit process, SOFTWARE\Microsoft\Windows matches Software\ ignoring case and
        /// becomes SOFTWARE\Wow6432Node\Microsoft\Windows; paths already under Wow6432Node or
        /// outside Software are returned unchanged.
        /// </summary>
        private static string PrepareFor32Bit(string subKey)
        {
            if (Wow6432SubKeyRequired())
            {
                if (subKey.StartsWith(g_wow6432ParentKeyPath, StringComparison.InvariantCultureIgnoreCase)
                    && !subKey.StartsWith(g_wow6432ParentKeyPath + g_wow6432KeySubPath, StringComparison.InvariantCultureIgnoreCase))
                {
                    subKey =
                            subKey.Substring(0, g_wow6432ParentKeyPath.Length)
                            + g_wow6432KeySubPath
                            + subKey.Substring(g_wow6432ParentKeyPath.Length);
                }
            }

            return subKey;
        }

        /// <summary>
        /// A 32-bit process on 64-bit Windows is redirected to Wow6432Node by the system itself, so
        /// only a 64-bit process needs the explicit path.
        /// </summary>
        private static bool Wow6432SubKeyRequired()
        {
            // pointer size is 32bit or 64bit
            return (IntPtr.Size == 8);
        }
    }
}

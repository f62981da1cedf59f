using System;
using System.Text;
using Dorsavan.Configuration;
using Dorsavan.Configuration.Provider;
using Dorsavan.Installation;
using Licence;
using Microsoft.Win32;
using Xunit;

namespace Dorsavan.Tests.Platform
{
    public class LicenceTests
    {
        /// <summary>
        /// LicenceUtils.Configuration is static, so it is put back even when the test fails.
        /// </summary>
        private static void WithLicenceSettings(IConfigurationPool pool, Action test)
        {
            IConfigurationProvider saved = LicenceUtils.Configuration;
            LicenceUtils.Configuration = new ConfigurationProvider(pool);
            try
            {
                test();
            }
            finally
            {
                LicenceUtils.Configuration = saved;
            }
        }

        [Fact]
        public void WithNoLicenceStoredTheCheckFails()
        {
            WithLicenceSettings(new ConfigurationPoolMemory(), () => Assert.False(LicenceUtils.IsLicenceValidCached()));
        }

        [Fact]
        public void AMalformedStoredNumberIsAnInvalidFormat()
        {
            var pool = new ConfigurationPoolMemory();
            // Well-formed Base64; only the text inside is not a licence number.
            pool.SetSingleValue("configuration.licence.licenceNumber", Convert.ToBase64String(Encoding.UTF8.GetBytes("not a licence")));
            WithLicenceSettings(pool, () => Assert.Equal(LicenceNumberState.INVALID_FORMAT, LicenceUtils.CheckLicenceNumber()));
        }

        [Fact]
        public void GetInstallIdReturnsTheIdThatInstallInfoStored()
        {
            // Where InstallInfo keeps its data in a 64-bit process; the value there is put back.
            string path = IntPtr.Size == 8 ? @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\SSW" : @"SOFTWARE\Microsoft\Windows\CurrentVersion\SSW";
            // The current value is kept so the finally can put it back; writing under LocalMachine
            // needs administrator rights.
            object saved;
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
                saved = key.GetValue("Data");
            try
            {
                var info = new InstallInfo(Guid.NewGuid(), DateTime.Today, null, DateTime.Today);
                InstallInfo.SetInstallInfo(info);
                Assert.Equal(info.InstallID, LicenceUtils.GetInstallId());
            }
            finally
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
                {
                    // There was no value before, so it is removed, and a missing one is not an
                    // error.
                    if (saved == null)
                        key.DeleteValue("Data", false);
                    else
                        key.SetValue("Data", saved);
                }
            }
        }
    }
}

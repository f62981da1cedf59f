using System;
using System.Globalization;
using Dorsavan.Constants;

namespace Dorsavan.Configuration.Provider
{
    /// <summary>
    /// Typed access to the settings pool; the parameterless constructor works over the registry.
    /// Values are stored as invariant text: booleans "True"/"False" (also read "1"/"0"), dates in
    /// the log time format, time spans as "d.hh:mm:ss", byte arrays as Base64. A value that cannot
    /// be parsed reads as the default.
    /// </summary>
    public class ConfigurationProvider : IConfigurationProvider
    {
        private Local _local;
        private Configuration _configuration;
        private AppData _appData;

        public ConfigurationProvider()
            : this(new ConfigurationPool())
        {
        }

        public ConfigurationProvider(IConfigurationPool configurationPool)
        {
            ConfigurationPool = configurationPool;
        }

        public IConfigurationPool ConfigurationPool { get; private set; }

        public Local Local
        {
            // Built on first use over this provider, then reused on every later read.
            get { return _local ?? (_local = new Local(this)); }
        }

        public Configuration Configuration
        {
            get { return _configuration ?? (_configuration = new Configuration(this)); }
        }

        public AppData AppData
        {
            get { return _appData ?? (_appData = new AppData(this)); }
        }

        public string GetSingleValue(string key, string defaultValue)
        {
            return ConfigurationPool.GetSingleValue(key, defaultValue);
        }

        public void SetSingleValue(string key, string value)
        {
            ConfigurationPool.SetSingleValue(key, value);
        }

        public string[] GetMultipleValue(string key, string[] defaultValue)
        {
            return ConfigurationPool.GetMultipleValue(key, defaultValue);
        }

        public void SetMultipleValue(string key, string[] value)
        {
            ConfigurationPool.SetMultipleValue(key, value);
        }

        public bool GetSingleValueBoolean(string key, bool defaultValue)
        {
            // Read with a null default so that a missing key fails the parse and yields
            // defaultValue. Besides "1" and "0", bool.TryParse accepts "true" or "false" in any
            // case.
            string value = GetSingleValue(key, null);
            bool result;
            if (value == "1") return true;
            if (value == "0") return false;
            return bool.TryParse(value, out result) ? result : defaultValue;
        }

        public void SetSingleValueBoolean(string key, bool value)
        {
            // bool.ToString writes "True" or "False", which the getter reads back.
            SetSingleValue(key, value.ToString());
        }

        public int GetSingleValueInt32(string key, int defaultValue)
        {
            int result;
            // Invariant culture keeps the text the same on every locale. A missing key, a
            // non-number, or a number beyond Int32 such as "3000000000" gives the default.
            return int.TryParse(GetSingleValue(key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        public void SetSingleValueInt32(string key, int value)
        {
            SetSingleValue(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public byte[] GetSingleValueByteArray(string key, byte[] defaultValue)
        {
            string value = GetSingleValue(key, null);
            // FromBase64String throws on null, and the catch below takes only FormatException, so
            // a missing key has to be handled here.
            if (value == null)
            {
                return defaultValue;
            }
            try
            {
                return Convert.FromBase64String(value);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
        }

        public void SetSingleValueByteArray(string key, byte[] value)
        {
            // Convert.ToBase64String throws on a null array, so null cannot be stored this way.
            SetSingleValue(key, Convert.ToBase64String(value));
        }

        public DateTime GetSingleValueDateTime(string key, DateTime defaultValue)
        {
            DateTime result;
            return DateTime.TryParse(GetSingleValue(key, null), CultureInfo.InvariantCulture, DateTimeStyles.None, out result) ? result : defaultValue;
        }

        public void SetSingleValueDateTime(string key, DateTime value)
        {
            SetSingleValue(key, value.ToLogFormat());
        }

        public TimeSpan GetSingleValueTimeSpan(string key, TimeSpan defaultValue)
        {
            TimeSpan result;
            return TimeSpan.TryParse(GetSingleValue(key, null), CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        public void SetSingleValueTimeSpan(string key, TimeSpan value)
        {
            // In the "c" format, 1 day 2 h 3 min 4 s is "1.02:03:04", which the getter reads back.
            SetSingleValue(key, value.ToString("c", CultureInfo.InvariantCulture));
        }
    }
}

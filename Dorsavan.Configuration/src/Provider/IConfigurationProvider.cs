using System;

namespace Dorsavan.Configuration.Provider
{
    /// <summary>
    /// The typed settings tree over a configuration pool.
    /// </summary>
    public interface IConfigurationProvider
    {
        /// <summary>
        /// The pool that every value is read from and written to.
        /// </summary>
        IConfigurationPool ConfigurationPool { get; }
        Local Local { get; }
        Configuration Configuration { get; }
        AppData AppData { get; }

        /// <summary>
        /// Getters return the default for a missing key, and the typed ones also for text they
        /// cannot parse. Read a key with the same type it was written with.
        /// </summary>
        string GetSingleValue(string key, string defaultValue);
        void SetSingleValue(string key, string value);
        string[] GetMultipleValue(string key, string[] defaultValue);
        void SetMultipleValue(string key, string[] value);
        bool GetSingleValueBoolean(string key, bool defaultValue);
        void SetSingleValueBoolean(string key, bool value);
        int GetSingleValueInt32(string key, int defaultValue);
        void SetSingleValueInt32(string key, int value);
        byte[] GetSingleValueByteArray(string key, byte[] defaultValue);
        void SetSingleValueByteArray(string key, byte[] value);
        DateTime GetSingleValueDateTime(string key, DateTime defaultValue);
        void SetSingleValueDateTime(string key, DateTime value);
        TimeSpan GetSingleValueTimeSpan(string key, TimeSpan defaultValue);
        void SetSingleValueTimeSpan(string key, TimeSpan value);
    }
}

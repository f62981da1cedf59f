/*
 * Keeps configuration properties in the registry under a hive and base path. A dotted property
 * name maps to a key path plus an item name, and its values are stored as the registry values
 * "item-0", "item-1" and so on. Reads, writes, deletes and exports each open the base key and hold
 * RegistryLock while they do. An export loads every property below the literal path prefix of its
 * filter, then drops names the filter does not match, ignoring case. ChangedNotifier takes such an
 * export as a snapshot, watches the key, and on each change exports again and reports the names
 * that were added, removed or altered.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Dorsavan.Constants;

namespace Dorsavan.Configuration
{
    public class ConfigurationPoolRegistry : ConfigurationPoolBase
    {
        /// <summary>
        /// Watches the pool's key and raises OnChange with the names whose values differ from the
        /// last snapshot. It holds an open key and a monitor until it is disposed.
        /// </summary>
        protected class ChangedNotifier : ConfigurationPoolChangedNotifierBase
        {
            private ConfigurationPoolRegistry _registryPool;
            private Dictionary<string, ConfigurationProperty> _properties;
            private RegistryUtils.RegistryMonitor _monitor;
            private RegistryKey _registryKey;

            /// <summary>
            /// The filter must not be null, because IgnoreCase reads its pattern and options.
            /// </summary>
            public ChangedNotifier(ConfigurationPoolRegistry registryPool, Regex filter)
                : base(IgnoreCase(filter))
            {
                lock (RegistryLock)
                {
                    // A writable key creates the base path if it is missing, so the monitor always
                    // gets a key to watch.
                    _registryKey = registryPool.GetKey(true);
                }
                _monitor = new RegistryUtils.RegistryMonitor(_registryKey);
                _monitor.RegChanged += new EventHandler(_monitor_RegChanged);
                _monitor.Error += new ErrorEventHandler(_monitor_Error);
                _monitor.Recursive = true;
                _monitor.RegChangeNotifyFilter = RegistryUtils.RegChangeNotifyFilter.Key | RegistryUtils.RegChangeNotifyFilter.Value;

                // The pool must be set before the snapshot below, because GetActualProperties
                // exports through it.
                _registryPool = registryPool;
                try
                {
                    _properties = GetActualProperties();
                }
                catch
                {
                    // The key and the monitor opened above are released before the failure goes on.
                    Dispose(true);
                    throw;
                }
                // Starting only after the snapshot exists means the first change event has a
                // baseline to compare with.
                _monitor.Start();
            }

            private Dictionary<string, ConfigurationProperty> GetActualProperties()
            {
                return _registryPool.ExportProperties(_filter);
            }

            /// <summary>
            /// A name counts as changed if it vanished, its value sequence differs, or it is new.
            /// For example, old {a.b:[1]} and new {a.b:[2], a.c:[x]} give {a.b, a.c}. Exceptions
            /// are logged and not rethrown, so a failed comparison does not reach the monitor's
            /// thread.
            /// </summary>
            private void _monitor_RegChanged(object sender, EventArgs args)
            {
                try
                {
                    var changed = new HashSet<string>();
                    var actual = GetActualProperties();
                    if (_properties != null)
                    {
                        foreach (var oldPair in _properties)
                        {
                            bool changedSingle = !(
                                actual != null &&
                                actual.ContainsKey(oldPair.Key) &&
                                actual[oldPair.Key].Value.SequenceEqual(oldPair.Value.Value));
                            if (changedSingle)
                            {
                                changed.Add(oldPair.Key);
                            }
                        }
                        if (actual != null)
                        {
                            foreach (string actualKey in actual.Keys)
                            {
                                bool changedSingle = !_properties.ContainsKey(actualKey);
                                if (changedSingle)
                                {
                                    changed.Add(actualKey);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (actual != null)
                        {
                            // With no earlier snapshot, every current name is reported.
                            changed = new HashSet<string>(actual.Keys);
                        }
                    }
                    if (changed.Count > 0)
                    {
                        OnChange(changed);
                        // The snapshot is replaced only when something changed, so events that
                        // touch no "-N" values leave it as it was.
                        _properties = actual;
                    }
                }
                catch (Exception ex)
                {
                    this.LogException(ex);
                }
            }

            private void _monitor_Error(object sender, ErrorEventArgs args)
            {
                this.LogException(args.GetException());
            }

            /// <summary>
            /// Reports to the shared Logger when one is set, and always to the base WriteLog.
            /// </summary>
            private void LogException(Exception ex)
            {
                if (Logger != null)
                {
                    Logger.LogException(ex);
                }
                WriteLog(ex);
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (_monitor != null)
                    {
                        // The monitor is disposed before the key it watches is closed.
                        _monitor.Dispose();
                        _monitor = null;
                    }
                    if (_registryKey != null)
                    {
                        // Closing a handle is a registry access too, so it takes the same lock as
                        // every other access.
                        lock (RegistryLock)
                        {
                            _registryKey.Dispose();
                        }
                        _registryKey = null;
                    }
                }
            }
        }

        public const string REGISTRY_DELIM = @"\";
        /// <summary>
        /// Separates an item name from its index in a value name, as in "port-0".
        /// </summary>
        public const string REGISTRY_NUM_DELIM = @"-";

        public const string DEFAULT_REGISTRY_PATH = @"Software\TALDERIA\OptimUser";

        /// <summary>
        /// Under Mono the handles of one key share their state, so threads that open, read, write
        /// and close keys at once break each other: every registry access of the settings takes
        /// this one lock. It is the RegistryKey type object, which the RegistryMonitor stand-in
        /// also takes while it polls.
        /// </summary>
        internal static readonly object RegistryLock = typeof(RegistryKey);

        /// <summary>
        /// Used together with DEFAULT_REGISTRY_PATH by the parameterless constructor.
        /// </summary>
        public static readonly RegistryKey DEFAULT_REGISTRY_HIVE = Registry.LocalMachine;

        private RegistryKey _hive;
        private string _path;

        public ConfigurationPoolRegistry()
            : this(DEFAULT_REGISTRY_HIVE, DEFAULT_REGISTRY_PATH)
        {
        }

        public ConfigurationPoolRegistry(RegistryKey registryHive, string basePath)
        {
            this._hive = registryHive;
            this._path = basePath;
        }

        /// <summary>
        /// Drops everything from the last "-" and turns "\" into ".", so "net\proxy\port-3" becomes
        /// "net.proxy.port". A null path returns null.
        /// </summary>
        private static string RegistryToConfigurationPath(string registryPath)
        {
            if (registryPath == null)
            {
                return null;
            }
            var delim = registryPath.LastIndexOf(REGISTRY_NUM_DELIM);
            if (delim >= 0)
            {
                registryPath = registryPath.Substring(0, delim);
            }
            return registryPath.Replace(REGISTRY_DELIM, ".");
        }

        private static string ConfigurationToRegistryPath(string path)
        {
            // "net.proxy.port" becomes "net\proxy\port".
            return path.Replace(".", @"\");
        }

        private static string CreateConfigurationPathFromRegistryName(string parentPath, string registryName)
        {
            // With a null parent, the name stands alone with no leading dot.
            return (parentPath != null ? (parentPath + ".") : string.Empty) + registryName;
        }

        /// <summary>
        /// Splits a registry path at its last "\" into a subkey path and an item name. For example,
        /// "net\proxy\port" gives Path "net\proxy" and Item "port". With no "\", Path stays null
        /// and Item is the whole string, meaning the item lives directly in the base key.
        /// </summary>
        struct RegistryPath
        {
            public string Path { get; set; }
            public string Item { get; set; }

            public RegistryPath(string path)
                : this()
            {
                var lastSlash = path.LastIndexOf(REGISTRY_DELIM);
                if (lastSlash >= 0)
                {
                    Path = ConfigurationToRegistryPath(path.Substring(0, lastSlash));
                }
                Item = path.Substring(lastSlash + REGISTRY_DELIM.Length);
            }
        }

        private RegistryPath CreateRegistryPath(string propertyPath)
        {
            return new RegistryPath(ConfigurationToRegistryPath(propertyPath));
        }

        /// <summary>
        /// Probes "name-0", "name-1" and on up to the key's value count, stopping at the first
        /// missing index. It appends each value's text to values when that list is given, and
        /// returns the found names, or null if none exist.
        /// </summary>
        private List<string> GetRegistryKeysForName(RegistryKey key, string name, List<string> values)
        {
            if (key == null)
            {
                return null;
            }

            var keyNameDelim = name + REGISTRY_NUM_DELIM;
            var foundKeys = new List<string>(key.ValueCount);

            for (int x = 0; x < key.ValueCount; x++)
            {
                var currentKey = keyNameDelim + x;
                var value = key.GetValue(currentKey);
                if (value == null)
                {
                    break;
                }
                foundKeys.Add(currentKey);
                if (values != null)
                {
                    values.Add(value.ToString());
                }
            }
            return foundKeys.Count > 0 ? foundKeys : null;
        }

        /// <summary>
        /// Returns null when the key is null or "name-0" is absent. Any read failure is rethrown
        /// wrapped with the key's name.
        /// </summary>
        private List<string> ReadRegistryValueData(RegistryKey key, string name)
        {
            if (key == null)
            {
                return null;
            }

            try
            {
                var data = new List<string>(key.ValueCount);
                GetRegistryKeysForName(key, name, data);
                return data.Count > 0 ? data : null;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error for registry key {0}.", key.Name), ex);
            }
        }

        /// <summary>
        /// Writes each element as a string value "name-x", then deletes the old higher indexes up
        /// to the first gap. For example, with old a-0 to a-2 and the new value [x], it sets a-0,
        /// deletes a-1 and a-2, and stops at the missing a-3. The bound is the larger of the new
        /// length and the key's value count, which covers every old index.
        /// </summary>
        private void CreateRegistryValueData(RegistryKey key, string name, string[] value)
        {
            if (key == null)
            {
                return;
            }

            var keyNameDelim = name + REGISTRY_NUM_DELIM;
            var searchKeys = new HashSet<string>(key.GetValueNames());
            int max = Math.Max(value.Length, searchKeys.Count);
            for (int x = 0; x < max; x++)
            {
                var currentKey = keyNameDelim + x;
                if (x < value.Length)
                {
                    key.SetValue(currentKey, value[x], RegistryValueKind.String);
                }
                else
                {
                    if (!searchKeys.Contains(currentKey))
                    {
                        break;
                    }
                    key.DeleteValue(currentKey);
                }
            }
        }

        private void DeleteRegistryValueData(RegistryKey key, string name)
        {
            if (key == null)
            {
                return;
            }

            var keyNameDelim = name + REGISTRY_NUM_DELIM;
            // The count is read once before the loop, because ValueCount shrinks as values are
            // deleted. Deleting with throwOnMissing false lets gaps pass.
            int count = key.ValueCount;
            for (int x = 0; x < count; x++)
            {
                var currentKey = keyNameDelim + x;
                key.DeleteValue(currentKey, false);
            }
        }

        /// <summary>
        /// Returns null when the base key, the subkey or "item-0" is missing.
        /// </summary>
        private List<string> GetValue(string propertyPath)
        {
            lock (RegistryLock)
            using (var rootKey = GetKey(false))
            {
                if (rootKey == null)
                {
                    return null;
                }

                var registry = CreateRegistryPath(propertyPath);
                using (var settingKey = registry.Path == null ? rootKey : rootKey.OpenSubKey(registry.Path))
                {
                    return ReadRegistryValueData(settingKey, registry.Item);
                }
            }
        }


        /// <summary>
        /// Only value names containing "-" become properties. A name is read once even though
        /// several indexed values share it. With key path "net\proxy", the values "port-0" and
        /// "port-1" give one property "net.proxy.port" holding both strings.
        /// </summary>
        private Dictionary<string, ConfigurationProperty> CreatePropertiesFromRegistryValueNames(RegistryKey key, string[] registryValueNames, string registryPath)
        {
            var properties = new Dictionary<string, ConfigurationProperty>(registryValueNames.Length);
            // A key path has no "-N" suffix to drop: only "\" turns into ".".
            var configurationParentPath = registryPath != null ? registryPath.Replace(REGISTRY_DELIM, ".") : null;
            foreach (var registryValueName in registryValueNames)
            {
                var delimPos = registryValueName.LastIndexOf(REGISTRY_NUM_DELIM);
                if (delimPos >= 0)
                {
                    var registryName = RegistryToConfigurationPath(registryValueName);
                    var configPath = CreateConfigurationPathFromRegistryName(configurationParentPath, registryName);
                    // only set a new value when it doesn't match an old value - "bug" in registry with keys like "value-0" and "value-00"
                    if (!properties.ContainsKey(configPath))
                    {
                        var registryData = ReadRegistryValueData(key, registryName);
                        if (registryData != null)
                        {
                            properties[configPath] = new ConfigurationProperty(configPath, registryData);
                        }
                    }
                }
            }
            return properties;
        }

        /// <summary>
        /// Loads every property below path, or below the base key when path is null, under one hold
        /// of the lock. If the base key is missing, the result is empty.
        /// </summary>
        private Dictionary<string, ConfigurationProperty> LoadPropertiesFromRegistry(string path)
        {
            WriteLog("LoadPropertiesFromRegistry() start");
            var properties = new Dictionary<string, ConfigurationProperty>();
            lock (RegistryLock)
            using (RegistryKey root = GetKey(false))
            {
                LoadPropertiesFromRegistry(root, path, properties);
            }
            WriteLog("LoadPropertiesFromRegistry() end");
            return properties;
        }

        /// <summary>
        /// path is always relative to settingKey, the base key, so each recursion opens its full
        /// path from there. Later properties overwrite earlier ones with the same name. A missing
        /// subkey adds nothing.
        /// </summary>
        private void LoadPropertiesFromRegistry(RegistryKey settingKey, string path, Dictionary<string, ConfigurationProperty> properties)
        {
            WriteLog("LoadPropertiesFromRegistry() start");
            if (settingKey == null)
            {
                WriteLog("LoadPropertiesFromRegistry() settingKey is null");
                return;
            }
            if (path != null)
            {
                WriteLog("LoadPropertiesFromRegistry() path", path);
            }
            RegistryKey key = (path != null) ? settingKey.OpenSubKey(path) : settingKey;
            if (key == null)
            {
                return;
            }
            try
            {
                var subKeyNames = key.GetSubKeyNames();
                var valueNames = key.GetValueNames();

                WriteLog("LoadPropertiesFromRegistry() Subkey count", subKeyNames.Length);
                WriteLog("LoadPropertiesFromRegistry() Value count", valueNames.Length);

                var propertiesOfThisLevel = CreatePropertiesFromRegistryValueNames(key, valueNames, path);
                foreach (ConfigurationProperty property in propertiesOfThisLevel.Values)
                {
                    properties[property.Name] = property;
                }

                foreach (string subKeyName in subKeyNames)
                {
                    string subKeyPath = string.Empty;
                    if (path == null)
                    {
                        subKeyPath = subKeyName;
                    }
                    else
                    {
                        // The full path is passed down so that nested property names carry every
                        // level, as in "a\b" giving "a.b.item".
                        subKeyPath = path + @"\" + subKeyName;
                    }

                    LoadPropertiesFromRegistry(settingKey, subKeyPath, properties);
                }
            }
            finally
            {
                // The base key belongs to the caller and is left open. Only subkeys opened here
                // are closed.
                if ((key != null) && (key != settingKey))
                {
                    key.Close();
                }
            }
            WriteLog("LoadPropertiesFromRegistry() end");
        }

        public override string GetSingleValue(string propertyName, string defaultValue)
        {
            var value = GetValue(propertyName);
            // A stored list is never empty, so First is the "-0" value.
            return value == null ? defaultValue : value.First();
        }

        public override string[] GetMultipleValue(string propertyName, string[] defaultValue)
        {
            var value = GetValue(propertyName);
            return value == null ? defaultValue : value.ToArray();
        }

        public override void SetSingleValue(string propertyName, string value)
        {
            SetMultipleValue(propertyName, new string[] { value });
        }

        /// <summary>
        /// An unchanged value is not written, so the registry is not touched and no change event
        /// follows. CreateSubKey creates any missing levels of the path.
        /// </summary>
        public override void SetMultipleValue(string propertyName, string[] value)
        {
            var oldValue = this.GetMultipleValue(propertyName, null);
            if (oldValue != null && oldValue.SequenceEqual(value))
            {
                return;
            }

            var registry = CreateRegistryPath(propertyName);
            lock (RegistryLock)
            using (var rootKey = GetKey(true))
            {
                using (var setting = registry.Path == null ? rootKey : rootKey.CreateSubKey(registry.Path, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    CreateRegistryValueData(setting, registry.Item, value);
                }
            }
        }

        public override void DeleteProperty(string propertyName)
        {
            var registry = CreateRegistryPath(propertyName);
            lock (RegistryLock)
            using (var rootKey = GetKey(true))
            {
                // If the subkey is missing, setting is null and the delete does nothing.
                using (var setting = registry.Path == null ? rootKey : rootKey.OpenSubKey(registry.Path, true))
                {
                    DeleteRegistryValueData(setting, registry.Item);
                }
            }
        }

        /// <summary>
        /// A read-only open returns null if the base path is missing, while a writable open creates
        /// it.
        /// </summary>
        protected RegistryKey GetKey(bool writable)
        {
            if (!writable)
            {
                return _hive.OpenSubKey(_path);
            }
            return _hive.CreateSubKey(_path);
        }

        /// <summary>
        /// Deletes each property that ExportProperties returns for the filter.
        /// </summary>
        public override void ClearSetting(Regex filter)
        {
            var propertiesToClear = ExportProperties(filter);
            foreach (var property in propertiesToClear.Keys)
            {
                DeleteProperty(property);
            }
        }

        /// <summary>
        /// The literal prefix of the filter narrows which subtree is read. For example,
        /// "^net\.proxy\.port" reads only below "net\proxy", and then only names matching the
        /// filter, ignoring case, are kept. A null filter exports everything.
        /// </summary>
        public Dictionary<string, ConfigurationProperty> ExportProperties(Regex filter)
        {
            var settingPath = ExtractPath(filter);
            // loading all, this is the most efficient way for the registry. Filtering afterwards is better
            var properties = LoadPropertiesFromRegistry(settingPath);
            var propertyNames = properties.Keys.ToList();
            if (filter != null)
            {
                filter = IgnoreCase(filter);
                foreach (var propertyName in propertyNames)
                {
                    if (!filter.Match(propertyName).Success)
                    {
                        properties.Remove(propertyName);
                    }
                }
            }
            return properties;
        }

        public override ConfigurationProperty[] ExportToPropertyArray(Regex filter)
        {
            return ExportProperties(filter).Values.ToArray();
        }

        /// <summary>
        /// Registry names are case-insensitive, and Mono's registry gives key names back in lower
        /// case, so filters match names whatever their case.
        /// </summary>
        internal static Regex IgnoreCase(Regex filter)
        {
            return new Regex(filter.ToString(), filter.Options | RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Cache of pattern to extracted path. It has no bound; it is read and written under its
        /// own lock, as the monitor's thread and callers' threads export at once.
        /// </summary>
        static Dictionary<string, string> _regexPaths = new Dictionary<string, string>();

        /// <summary>
        /// The first of these characters after the anchor ends the literal prefix.
        /// </summary>
        static readonly HashSet<char> REGEX_SPECIALCHARS = new HashSet<char>(@"\.()[{|?+*^$");

        protected static string ExtractPath(Regex regex)
        {
            if (regex == null)
            {
                return null;
            }
            return ExtractPath(regex.ToString());
        }

        /// <summary>
        /// Each distinct pattern is computed once and then served from the cache.
        /// </summary>
        private static string ExtractPath(string pattern)
        {
            lock (_regexPaths)
            {
                if (!_regexPaths.ContainsKey(pattern))
                {
                    _regexPaths[pattern] = ExtractPathIntern(pattern);
                }
                return _regexPaths[pattern];
            }
        }

        /// <summary>
        /// Only patterns anchored with "^" yield a path. Each segment ending in "\." is appended,
        /// so for "^net\.proxy\.port" the result is "net\proxy". The last segment is left out
        /// because it may be only part of a name. "^net\.(a|b)" gives "net", and "^a.b" stops at
        /// the bare "." and gives null, meaning everything is loaded.
        /// </summary>
        private static string ExtractPathIntern(string pattern)
        {
            if (pattern[0] != '^')
            {
                return null;
            }
            var result = new StringBuilder();
            var copyFrom = 1;
            for (int x = copyFrom; x < pattern.Length; x++)
            {
                var isLastChar = x == pattern.Length - 1;
                if (pattern[x] == '\\' && !isLastChar && (pattern[x + 1] == '.'))
                {
                    SettingPathAppend(result, pattern.Substring(copyFrom, x - copyFrom));
                    x++;
                    copyFrom = x + 1;
                }
                else if (REGEX_SPECIALCHARS.Contains(pattern[x]))
                {
                    break;
                }
            }
            return (result.Length > 0) ? result.ToString() : null;
        }

        private static void SettingPathAppend(StringBuilder path, string key)
        {
            if (path.Length > 0)
            {
                path.Append('\\');
            }
            path.Append(key);
        }

        /// <summary>
        /// Each call opens a new key and monitor, which stay held until the caller disposes the
        /// notifier.
        /// </summary>
        public override IConfigurationChangedNotifier GetChangedNotifier(Regex filter)
        {
            return new ChangedNotifier(this, filter);
        }

        private void LogException(Exception ex)
        {
            if (Logger != null)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Shared by the pool and every notifier. When it is null, logging to it is skipped.
        /// </summary>
        public static ILogger Logger = null;

        /// <summary>
        /// Each operation opens and closes its own keys, so there is nothing to release here.
        /// </summary>
        public override void Dispose()
        {
        }
    }
}

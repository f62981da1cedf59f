// Stand-in for the third-party RegistryUtils.RegistryMonitor (a wrapper over advapi32
// RegNotifyChangeKeyValue, which Mono lacks). It has only the members this project calls and
// polls the watched key: when the key's subkeys or values (its subtree when Recursive) differ
// from the last poll, it raises RegChanged.
using System;
using System.IO;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace RegistryUtils
{
    [Flags]
    public enum RegChangeNotifyFilter
    {
        Key = 1,
        Attribute = 2,
        Value = 4,
        Security = 8
    }

    public class RegistryMonitor : IDisposable
    {
        private const int POLL_INTERVAL_MS = 500;

        private readonly RegistryKey _hive;
        private readonly string _subKey;
        private Thread _thread;
        private volatile bool _stopping;

        /// <summary>
        /// The monitors of one process poll one at a time, and not while the settings pool (007
        /// ConfigurationPoolRegistry) reads or writes: in Mono's registry a key read while another
        /// thread closes a handle of it fails, which ended that monitor. The pool takes the same
        /// object, the RegistryKey type. Handlers run outside it (they read the registry themselves).
        /// </summary>
        private static readonly object PollLock = typeof(RegistryKey);

        public event EventHandler RegChanged;
        public event ErrorEventHandler Error;

        public bool Recursive { get; set; }
        public RegChangeNotifyFilter RegChangeNotifyFilter { get; set; }

        /// <summary>
        /// Only the key's name is kept: each poll opens the key anew, since Mono's registry makes
        /// a key that stays open unusable once another handle of the same key is closed.
        /// </summary>
        public RegistryMonitor(RegistryKey registryKey)
        {
            string name = registryKey.Name;
            int slash = name.IndexOf('\\');
            _subKey = slash < 0 ? string.Empty : name.Substring(slash + 1);
            switch (slash < 0 ? name : name.Substring(0, slash))
            {
                case "HKEY_CURRENT_USER": _hive = Registry.CurrentUser; break;
                case "HKEY_USERS": _hive = Registry.Users; break;
                case "HKEY_CLASSES_ROOT": _hive = Registry.ClassesRoot; break;
                default: _hive = Registry.LocalMachine; break;
            }
            RegChangeNotifyFilter = RegChangeNotifyFilter.Key | RegChangeNotifyFilter.Value;
        }

        public RegistryMonitor(RegistryHive registryHive, string subKey)
        {
            _hive = RegistryKey.OpenBaseKey(registryHive, RegistryView.Default);
            _subKey = subKey;
            RegChangeNotifyFilter = RegChangeNotifyFilter.Key | RegChangeNotifyFilter.Value;
        }

        public void Start()
        {
            if (_thread != null)
            {
                return;
            }
            _stopping = false;
            string first;
            lock (PollLock)
            {
                first = Snapshot();
            }
            _thread = new Thread(() => Poll(first)) { IsBackground = true, Name = "RegistryMonitor" };
            _thread.Start();
        }

        public void Stop()
        {
            _stopping = true;
            if (_thread != null && _thread != Thread.CurrentThread)
            {
                _thread.Join();
            }
            _thread = null;
        }

        public void Dispose()
        {
            Stop();
        }

        private string Snapshot()
        {
            var snapshot = new StringBuilder();
            using (RegistryKey key = _hive.OpenSubKey(_subKey))
            {
                if (key != null)
                {
                    Describe(key, snapshot);
                }
            }
            return snapshot.ToString();
        }

        private void Poll(string last)
        {
            while (!_stopping)
            {
                Thread.Sleep(POLL_INTERVAL_MS);
                try
                {
                    string now;
                    lock (PollLock)
                    {
                        now = Snapshot();
                    }
                    if (now != last)
                    {
                        RegChanged?.Invoke(this, EventArgs.Empty);
                    }
                    last = now;
                }
                catch (Exception ex)
                {
                    Error?.Invoke(this, new ErrorEventArgs(ex));
                    return;
                }
            }
        }

        private void Describe(RegistryKey key, StringBuilder snapshot)
        {
            if ((RegChangeNotifyFilter & RegChangeNotifyFilter.Value) != 0)
            {
                foreach (string name in key.GetValueNames())
                {
                    snapshot.Append(name).Append('=').Append(key.GetValue(name)).Append('\n');
                }
            }
            foreach (string subKeyName in key.GetSubKeyNames())
            {
                if ((RegChangeNotifyFilter & RegChangeNotifyFilter.Key) != 0)
                {
                    snapshot.Append('[').Append(subKeyName).Append("]\n");
                }
                if (Recursive)
                {
                    using (RegistryKey subKey = key.OpenSubKey(subKeyName))
                    {
                        if (subKey != null)
                        {
                            Describe(subKey, snapshot);
                        }
                    }
                }
            }
        }
    }
}

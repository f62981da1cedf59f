using System;
using System.Collections.Generic;
using System.Linq;
using Dorsavan.Configuration;

namespace Dorsavan.Tests
{
    /// <summary>
    /// The named settings of this computer as they are now, put back when disposed: a test that
    /// must change the settings the programs read leaves them as it found them.
    /// </summary>
    internal sealed class MachineSettings : IDisposable
    {
        private readonly ConfigurationPoolRegistry _pool = new ConfigurationPoolRegistry();
        private readonly Dictionary<string, string[]> _saved;

        public MachineSettings(params string[] names)
        {
            _saved = names.ToDictionary(name => name, name => _pool.GetMultipleValue(name, null));
        }

        public void Dispose()
        {
            foreach (var setting in _saved)
            {
                if (setting.Value == null)
                    _pool.DeleteProperty(setting.Key);
                else
                    _pool.SetMultipleValue(setting.Key, setting.Value);
            }
        }
    }
}

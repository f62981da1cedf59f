// Stand-in for SharpSetup.Base.SetupHelper of the SharpSetup installer framework (which runs
// Windows Installer through msi.dll, not available here). It has only the members Gui calls:
// it keeps the command line, raises Install or SilentInstall as the arguments ask, and hands the
// command-line NAME=VALUE properties to the open package (MsiConnection).
using System;
using System.Collections.Generic;

namespace SharpSetup.Base
{
    public static class SetupHelper
    {
        public const string SilentSwitch = "SSSP.MODE=SILENT";

        private static bool _isSilent;

        /// <summary>
        /// NAME=VALUE arguments of the command line (other than the SSSP switches).
        /// </summary>
        internal static readonly Dictionary<string, string> CommandLineProperties = new Dictionary<string, string>();

        public static event EventHandler Install;

        public static event EventHandler SilentInstall;

        /// <summary>
        /// args[0] is the culture; SSSP.MODE=SILENT asks for a silent run; every other NAME=VALUE
        /// argument is a package property.
        /// </summary>
        public static void Initialize(string[] args)
        {
            _isSilent = false;
            CommandLineProperties.Clear();
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i] == SilentSwitch)
                {
                    _isSilent = true;
                    continue;
                }
                int index = args[i].IndexOf('=');
                if (index > 0 && !args[i].StartsWith("SSSP.", StringComparison.OrdinalIgnoreCase))
                {
                    CommandLineProperties[args[i].Substring(0, index)] = args[i].Substring(index + 1);
                }
            }
        }

        /// <summary>
        /// Raises SilentInstall or Install on the calling thread and returns when it is handled.
        /// </summary>
        public static void StartInstallation()
        {
            EventHandler handler = _isSilent ? SilentInstall : Install;
            if (handler != null)
            {
                handler(null, EventArgs.Empty);
            }
        }

        public static bool Is64BitOperatingSystem()
        {
            return Environment.Is64BitOperatingSystem;
        }

        /// <summary>
        /// Puts the command-line properties into the open package; without an open package (or
        /// before Initialize) there is nothing to do.
        /// </summary>
        public static void ApplyMsiProperties()
        {
            MsiConnection.Instance.ApplyProperties(CommandLineProperties);
        }
    }
}

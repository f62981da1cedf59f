// Stand-in for SharpSetup.Base.MsiConnection of the SharpSetup installer framework (a session of
// Windows Installer, msi.dll, not available here). The package is the stand-in's own plain file
// of NAME=VALUE lines (OptimUser.msi beside it). Install, Repair and Uninstall do not copy files:
// they record the installed product with its properties in "<package>.installed" and append each
// action to "<package>.log", so that the next run sees what is installed. Results are Windows
// Installer error codes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace SharpSetup.Base
{
    public class MsiConnection
    {
        public const int ERROR_SUCCESS = 0;
        public const int ERROR_UNKNOWN_PRODUCT = 1605;
        public const int ERROR_PRODUCT_VERSION = 1638;

        private static readonly MsiConnection _instance = new MsiConnection();

        private string _packagePath;
        private Dictionary<string, string> _properties;

        public static MsiConnection Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Opens the package to read its properties; the flag is not used by the stand-in.
        /// </summary>
        public void Open(string msiPath, bool flag)
        {
            _properties = ReadProperties(msiPath);
            _packagePath = msiPath;
        }

        /// <summary>
        /// An undefined property is the empty string, as in Windows Installer.
        /// </summary>
        public string GetProperty(string name)
        {
            string value;
            return OpenProperties().TryGetValue(name, out value) ? value : "";
        }

        public void CloseCurrent()
        {
            _packagePath = null;
            _properties = null;
        }

        internal void ApplyProperties(Dictionary<string, string> properties)
        {
            if (_properties == null)
            {
                return;
            }
            foreach (KeyValuePair<string, string> property in properties)
            {
                _properties[property.Key] = property.Value;
            }
        }

        /// <summary>
        /// Installs the open package with the NAME=VALUE (or NAME="VALUE") pairs of commandLine.
        /// Over an older installed version it is an upgrade; over the same or a newer one it fails.
        /// </summary>
        public int Install(string commandLine)
        {
            Dictionary<string, string> installed = ReadInstalled();
            string action = "Install";
            if (installed != null)
            {
                if (new Version(installed["ProductVersion"]) >= new Version(GetProperty("ProductVersion")))
                {
                    return Record("Install", commandLine, ERROR_PRODUCT_VERSION);
                }
                action = "Upgrade";
            }
            Dictionary<string, string> properties = new Dictionary<string, string>(OpenProperties());
            ApplyCommandLine(properties, commandLine);
            WriteInstalled(properties);
            return Record(action, commandLine, ERROR_SUCCESS);
        }

        public int Repair(string commandLine)
        {
            Dictionary<string, string> installed = ReadInstalled();
            if (installed == null)
            {
                return Record("Repair", commandLine, ERROR_UNKNOWN_PRODUCT);
            }
            ApplyCommandLine(installed, commandLine);
            WriteInstalled(installed);
            return Record("Repair", commandLine, ERROR_SUCCESS);
        }

        public int Uninstall(string commandLine)
        {
            if (ReadInstalled() == null)
            {
                return Record("Uninstall", commandLine, ERROR_UNKNOWN_PRODUCT);
            }
            File.Delete(InstalledPath);
            return Record("Uninstall", commandLine, ERROR_SUCCESS);
        }

        private Dictionary<string, string> OpenProperties()
        {
            if (_properties == null)
            {
                throw new InvalidOperationException("No installer package is open.");
            }
            return _properties;
        }

        private string InstalledPath
        {
            get { return OpenPackagePath + ".installed"; }
        }

        private string OpenPackagePath
        {
            get
            {
                OpenProperties();
                return _packagePath;
            }
        }

        private Dictionary<string, string> ReadInstalled()
        {
            return File.Exists(InstalledPath) ? ReadProperties(InstalledPath) : null;
        }

        private void WriteInstalled(Dictionary<string, string> properties)
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> property in properties)
            {
                lines.Add(property.Key + "=" + property.Value);
            }
            File.WriteAllLines(InstalledPath, lines);
        }

        private int Record(string action, string commandLine, int result)
        {
            File.AppendAllText(OpenPackagePath + ".log", string.Format("{0:s} {1} {2} result={3} {4}{5}",
                DateTime.Now, action, GetProperty("ProductVersion"), result, commandLine, Environment.NewLine));
            return result;
        }

        private static void ApplyCommandLine(Dictionary<string, string> properties, string commandLine)
        {
            foreach (Match match in Regex.Matches(commandLine ?? "", "([A-Za-z_][\\w.]*)=(\"([^\"]*)\"|(\\S*))"))
            {
                properties[match.Groups[1].Value] = match.Groups[3].Success ? match.Groups[3].Value : match.Groups[4].Value;
            }
        }

        private static Dictionary<string, string> ReadProperties(string path)
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(path))
            {
                int index = line.IndexOf('=');
                if (index > 0 && !line.StartsWith("#"))
                {
                    properties[line.Substring(0, index)] = line.Substring(index + 1);
                }
            }
            return properties;
        }
    }
}

// Stand-in for Windows Installer (msi.dll), the products it has installed and the packages it reads;
// not available here. Packages are the plain files of the SharpSetup stand-in (stubs/SharpSetup):
// NAME=VALUE property lines. An installed product is recorded as "<package>.installed" (the
// package's properties with those of the command line), as the SharpSetup stand-in records it, in
// the program's folder (bin/); that record is the product's cached package (LocalPackage).
// Each action is appended to "<package>.log" beside it. Results are Windows Installer error codes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace WindowsInstaller
{
    /// <summary>
    /// An installed product (MsiEnumProducts / MsiGetProductInfo).
    /// </summary>
    public class Product
    {
        private readonly string _record;

        internal Product(string record)
        {
            _record = record;
        }

        /// <summary>
        /// A property of the installed product; "LocalPackage" is its cached package. An unknown
        /// property is the empty string.
        /// </summary>
        public string GetInfo(string property)
        {
            if (property == "LocalPackage")
            {
                return _record;
            }
            string value;
            return Installer.ReadPackage(_record).TryGetValue(property, out value) ? value : "";
        }
    }

    public static class Installer
    {
        public const int ERROR_SUCCESS = 0;
        public const int ERROR_INSTALL_PACKAGE_OPEN_FAILED = 1619;
        public const int ERROR_PRODUCT_VERSION = 1638;

        /// <summary>
        /// Where the installed products are recorded: the program's folder.
        /// </summary>
        public static string ProductsFolder
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        public static IEnumerable<Product> GetProducts()
        {
            return Directory.GetFiles(ProductsFolder, "*.installed").OrderBy(f => f).Select(f => new Product(f)).ToList();
        }

        /// <summary>
        /// The Property table of a package.
        /// </summary>
        public static Dictionary<string, string> ReadPackage(string path)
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

        /// <summary>
        /// Installs the package with the NAME=VALUE (or NAME="VALUE") pairs of commandLine. Over an
        /// installed product of the same UpgradeCode and an older version it is an upgrade of that
        /// product; over the same or a newer version it fails.
        /// </summary>
        public static int Install(string packagePath, string commandLine, string logPath)
        {
            Dictionary<string, string> properties;
            try
            {
                properties = ReadPackage(packagePath);
            }
            catch (IOException)
            {
                return Record(Path.Combine(ProductsFolder, Path.GetFileName(packagePath)), "Install", "", commandLine, ERROR_INSTALL_PACKAGE_OPEN_FAILED, logPath);
            }
            foreach (Match match in Regex.Matches(commandLine ?? "", "([A-Za-z_][\\w.]*)=(\"([^\"]*)\"|(\\S*))"))
            {
                properties[match.Groups[1].Value] = match.Groups[3].Success ? match.Groups[3].Value : match.Groups[4].Value;
            }
            string version = properties.ContainsKey("ProductVersion") ? properties["ProductVersion"] : "";

            // UpgradeCodes are GUIDs: their text is compared whatever its case.
            Product installed = GetProducts().FirstOrDefault(p => properties.ContainsKey("UpgradeCode")
                && string.Equals(p.GetInfo("UpgradeCode"), properties["UpgradeCode"], StringComparison.OrdinalIgnoreCase));
            string record = installed == null ? Path.Combine(ProductsFolder, Path.GetFileName(packagePath) + ".installed") : installed.GetInfo("LocalPackage");
            string package = record.Substring(0, record.Length - ".installed".Length);
            string action = "Install";
            if (installed != null)
            {
                if (new Version(installed.GetInfo("ProductVersion")) >= new Version(version))
                {
                    return Record(package, "Install", version, commandLine, ERROR_PRODUCT_VERSION, logPath);
                }
                action = "Upgrade";
            }
            File.WriteAllLines(record, properties.Select(p => p.Key + "=" + p.Value));
            return Record(package, action, version, commandLine, ERROR_SUCCESS, logPath);
        }

        private static int Record(string package, string action, string version, string commandLine, int result, string logPath)
        {
            string line = string.Format("{0:s} {1} {2} result={3} {4}{5}", DateTime.Now, action, version, result, commandLine, Environment.NewLine);
            File.AppendAllText(package + ".log", line);
            if (logPath != null)
            {
                File.AppendAllText(logPath, line);
            }
            return result;
        }
    }
}

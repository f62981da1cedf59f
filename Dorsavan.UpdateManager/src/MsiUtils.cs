namespace Dorsavan.UpdateManager
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using WindowsInstaller;

    /// <summary>
    /// The installed products and packages of Windows Installer.
    /// </summary>
    internal static class MsiUtils
    {
        /// <summary>
        /// The cached package of the first installed product that predicate accepts; null when none.
        /// </summary>
        public static string GetPackagePath(Func<Product, bool> predicate)
        {
            Product product = Installer.GetProducts().FirstOrDefault(predicate);
            return product == null ? null : product.GetInfo("LocalPackage");
        }

        /// <summary>
        /// The named properties of a package's Property table (null for one it lacks).
        /// </summary>
        public static IDictionary<string, string> GetProperties(string msiPath, params string[] names)
        {
            Dictionary<string, string> table = Installer.ReadPackage(msiPath);
            return names.ToDictionary(name => name, name => table.ContainsKey(name) ? table[name] : null);
        }
    }
}

namespace Dorsavan.UpdateManager
{
    using System;
    using System.IO;
    using Dorsavan.UpdateManager.UpdateRepositoryClient;

    /// <summary>
    /// The calls to the update repository (its endpoint UpdateRepositoryClient.IUpdateScenario001
    /// comes from the program's .config).
    /// </summary>
    internal static class ProductUpdate
    {
        public static CheckForUpdateResponse CheckUpdate(string version, string productCode, string packageCode, string upgradeCode)
        {
            using (UpdateScenario001Client client = new UpdateScenario001Client())
            {
                return client.CheckForUpdate(new CheckForUpdateRequest
                {
                    ProductVersion = version,
                    ProductCode = new Guid(productCode),
                    PackageCode = new Guid(packageCode),
                    UpgradeCode = new Guid(upgradeCode)
                });
            }
        }

        /// <summary>
        /// The package's content; the caller reads it to the end and closes it.
        /// </summary>
        public static Stream GetPackage(Guid productCode, Guid packageCode, Guid upgradeCode)
        {
            UpdateScenario001Client client = new UpdateScenario001Client();
            return client.GetPackage(new GetPackageRequest { ProductCode = productCode, PackageCode = packageCode, UpgradeCode = upgradeCode });
        }
    }
}

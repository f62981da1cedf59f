// Stand-in for the vendor update repository web service, the server of 039
// UpdateRepositoryClient.IUpdateScenario001. It offers the packages in one folder (plain packages
// of the Windows Installer stand-in, stubs/WindowsInstaller: NAME=VALUE lines with ProductVersion,
// ProductCode, PackageCode and UpgradeCode): CheckForUpdate answers with the newest package of the
// asked UpgradeCode when it is newer than the asked version, GetPackage streams the package of a
// PackageCode. It listens (basicHttpBinding, streamed responses) at the "address" of
// UpdateRepository.exe.config, offers the folder "packages" named there, and runs until the process
// is killed.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Dorsavan.UpdateManager.UpdateRepositoryClient;
using WindowsInstaller;

namespace UpdateRepository
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class UpdateRepositoryService : IUpdateScenario001
    {
        private readonly string _packages;

        public UpdateRepositoryService(string packages)
        {
            _packages = packages;
        }

        public CheckForUpdateResponse CheckForUpdate(CheckForUpdateRequest request)
        {
            var newest = Directory.GetFiles(_packages)
                .Select(file => new { File = file, Properties = Installer.ReadPackage(file) })
                .Where(package => new Guid(package.Properties["UpgradeCode"]) == request.UpgradeCode)
                .OrderByDescending(package => new Version(package.Properties["ProductVersion"]))
                .FirstOrDefault();
            if (newest == null)
            {
                return new CheckForUpdateResponse { Status = UpdateStatus.UnknownProduct, Info = "No package of this product." };
            }
            if (new Version(newest.Properties["ProductVersion"]) <= new Version(request.ProductVersion))
            {
                return new CheckForUpdateResponse { Status = UpdateStatus.NoUpdate, Info = "No newer package." };
            }
            return new CheckForUpdateResponse
            {
                Status = UpdateStatus.OK,
                Info = Path.GetFileName(newest.File),
                UpgradeCode = request.UpgradeCode,
                ProductCode = new Guid(newest.Properties["ProductCode"]),
                ProductVersion = newest.Properties["ProductVersion"],
                PackageCode = new Guid(newest.Properties["PackageCode"]),
                PackageSize = new FileInfo(newest.File).Length
            };
        }

        public Stream GetPackage(GetPackageRequest request)
        {
            string file = Directory.GetFiles(_packages).FirstOrDefault(f => new Guid(Installer.ReadPackage(f)["PackageCode"]) == request.PackageCode);
            if (file == null)
            {
                throw new FaultException("No package " + request.PackageCode + ".");
            }
            return File.OpenRead(file);
        }
    }

    public static class Program
    {
        public static BasicHttpBinding Binding()
        {
            return new BasicHttpBinding { TransferMode = TransferMode.StreamedResponse, MaxReceivedMessageSize = int.MaxValue };
        }

        public static void Main()
        {
            string address = ConfigurationManager.AppSettings["address"];
            string packages = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["packages"]);
            Directory.CreateDirectory(packages);
            var host = new ServiceHost(new UpdateRepositoryService(packages));
            host.AddServiceEndpoint(typeof(IUpdateScenario001), Binding(), address);
            host.Open();
            Console.WriteLine("Update repository stand-in listening on " + address + ", packages in " + packages);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

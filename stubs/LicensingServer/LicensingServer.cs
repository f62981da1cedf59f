// Stand-in for the vendor licensing web service, the server of 016 Licence.LicensingReference.ILicensing
// (Activate, RenewalFreeLicence, Register, Validate, InstallationEnded). It refuses every request
// with the status "License not found." and hands out no licence. It listens (basicHttpBinding) at
// the "address" of LicensingServer.exe.config and runs until the process is killed.
using System;
using System.Configuration;
using System.ServiceModel;
using System.Threading;
using Licence.LicensingReference;

namespace LicensingServer
{
    public class LicensingService : ILicensing
    {
        private const int STATUS_LICENSE_NOT_FOUND = 55010;
        private const string REFUSED = "Refused by the licensing stand-in.";

        public LicenseActivationResponse Activate(LicenseActivationRequest request)
        {
            return new LicenseActivationResponse { Status = STATUS_LICENSE_NOT_FOUND, Info = REFUSED };
        }

        public RenewalFreeLicenceResponse RenewalFreeLicence(RenewalFreeLicenceRequest request)
        {
            return new RenewalFreeLicenceResponse { Status = STATUS_LICENSE_NOT_FOUND, Info = REFUSED };
        }

        public LicenseRegistrationResponse Register(LicenseRegistrationRequest request)
        {
            return new LicenseRegistrationResponse { Status = STATUS_LICENSE_NOT_FOUND, Info = REFUSED };
        }

        public LicenseValidationResponse Validate(LicenseValidationRequest request)
        {
            return new LicenseValidationResponse { Status = STATUS_LICENSE_NOT_FOUND, Info = REFUSED };
        }

        public InstallationInformationResponse InstallationEnded(InstallationInformationRequest request)
        {
            return new InstallationInformationResponse { Status = STATUS_LICENSE_NOT_FOUND, Info = REFUSED };
        }
    }

    public static class Program
    {
        public static void Main()
        {
            string address = ConfigurationManager.AppSettings["address"];
            var host = new ServiceHost(typeof(LicensingService));
            host.AddServiceEndpoint(typeof(ILicensing), new BasicHttpBinding(), address);
            host.Open();
            Console.WriteLine("Licensing stand-in listening on " + address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

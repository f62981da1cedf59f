using System;
using System.Security.Principal;
using System.ServiceProcess;
using Dorsavan.AppLog;

namespace Dorsavan.ClientManagementService
{
    static class Program
    {
        static void Main(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // Relative paths resolve against the executable's folder.
            System.IO.Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            ClientManagementWindowsService service = new ClientManagementWindowsService();

            if (Environment.UserInteractive && !WindowsIdentity.GetCurrent().IsSystem)
            {
                service.StartConsoleApplication(args);

                Console.WriteLine("Press any key to stop program...");
                Console.Read();

                service.StopConsoleApplication();
            }
            else
            {
                ServiceBase.Run(service);
            }
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            AppLogClient.QuickSendException((Exception)args.ExceptionObject, true);
        }
    }
}

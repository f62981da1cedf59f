/*
 * Runs the service as a console app when a non-SYSTEM user launches it interactively, stopping it
 * after console input; otherwise the Windows service control manager hosts it. Unhandled
 * exceptions go to the app log.
 */
using System;
using System.Security.Principal;
using System.ServiceProcess;
using Dorsavan.AppLog;

namespace Dorsavan.SystemService
{
    static class Program
    {
        static void Main(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // Points the working directory at the executable's folder so relative paths resolve
            // there in both modes.
            System.IO.Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            SystemWindowsService service = new SystemWindowsService();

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

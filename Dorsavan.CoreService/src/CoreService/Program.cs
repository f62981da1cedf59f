/*
 * Entry point that registers crash logging and fixes the working directory, then runs
 * CoreWindowsService in one of two ways: as a console program when started interactively by a
 * non-SYSTEM account, or under the Service Control Manager otherwise.
 */
#region Using Directives
using System;
using System.ServiceProcess;
using System.IO;
using System.Security.Principal;
using Dorsavan.AppLog;
#endregion

namespace Dorsavan.CoreService
{
    /// <summary>
    /// Dorsavan.CoreService.Program type.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            // Services start with the system directory as their current directory, so relative
            // paths here resolve against the executable's folder instead.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            CoreWindowsService service = new CoreWindowsService();
            if (Environment.UserInteractive && !WindowsIdentity.GetCurrent().IsSystem)
            {
                // Console mode runs until one character is read from input, then stops the service
                // explicitly.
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

/*
 * Starts the log server either as a Windows service or, when run interactively by a user other
 * than SYSTEM, as a console app driven by single key presses. Unhandled exceptions are logged and
 * passed to LogLost. Option 3 writes a fixed sample configuration for three database regions.
 */
using System;
using System.IO;
using System.ServiceProcess;
using System.Security.Principal;
using Dorsavan.Configuration.Provider;
using Dorsavan.Constants;
using Dorsavan.Utils;

namespace Dorsavan.LogServer
{
	internal class Program
	{
		private static void Main(string[] args)
		{
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
			// Relative paths such as the SubDir values below resolve against the executable's
			// folder, whatever the launch directory was.
			Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

			var service = new LogServerWindowsService();
			if (Environment.UserInteractive && !WindowsIdentity.GetCurrent().IsSystem)
			{
				service.StartConsoleApplication(args);
				PrintInfo();

				// Keys other than 0 to 3 are ignored, and the loop waits for the next key.
				while (true)
				{
					var keyChar = Console.ReadKey().KeyChar;
					switch (keyChar)
					{
						case '0':
							service.StopConsoleApplication();
							// Returning here ensures ServiceBase.Run is never reached in console
							// mode.
							return;
						case '1':
							service.StartConsoleApplication(args);
							break;
						case '2':
							service.StopConsoleApplication();
							break;
						case '3':
							InitConfiguration(new ConfigurationProvider());
							break;
					}
				}
			}

			// Non-interactive or SYSTEM runs reach this line and hand control to the service
			// control manager.
			ServiceBase.Run(service);
		}

		static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs args)
		{
			WriteLog(args.ExceptionObject);
			Dorsavan.Utils.LogUtils.LogLost((Exception)args.ExceptionObject, true);
		}

		public static void WriteLog(params object[] objParams)
		{
			Dorsavan.Constants.LogUtils.WriteLog("LogServer", objParams);
		}

		private static void PrintInfo()
		{
			Console.WriteLine("LogServer");
			Console.WriteLine("=========");
			Console.WriteLine("0 - Exit");
			Console.WriteLine("1 - Start");
			Console.WriteLine("2 - Stop");
			Console.WriteLine("3 - Init configuration");
		}

		private static void InitConfiguration(ConfigurationProvider configurationProvider)
		{
			var copyToAppInfoExceptions = new[]
													{
														"1;5",
														"2;*"
													};
			configurationProvider.Configuration.LogServerService.CopyToAppInfoExceptions.SetValue(
				copyToAppInfoExceptions);
			// Each region entry has three semicolon-separated fields; the first is the region id
			// that the SubDir and FilePrefix settings below are indexed by.
			var dbRegions = new[]
							{
								string.Format("{0};{1};{2}", 1, 3, "*"),
								string.Format("{0};{1};{2}", 2, 3, "4,5,6"),
								string.Format("{0};{1};{2}", 3, 3, "5")
							};

			configurationProvider.Local.LogServerDatabase.DbRegions.SetValue(dbRegions);

			configurationProvider.Local.LogServerDatabase[1].SubDir.SetValue("log\\subDir1\\all");
			configurationProvider.Local.LogServerDatabase[1].FilePrefix.SetValue("prefix1");

			configurationProvider.Local.LogServerDatabase[2].SubDir.SetValue("log\\subDir2\\all");
			configurationProvider.Local.LogServerDatabase[2].FilePrefix.SetValue("prefix2");

			configurationProvider.Local.LogServerDatabase[3].SubDir.SetValue("log\\subDir3\\all");
			configurationProvider.Local.LogServerDatabase[3].FilePrefix.SetValue("prefix3");
		}
	}
}

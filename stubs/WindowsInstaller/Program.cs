// Stand-in for msiexec.exe, the Windows Installer command line: "/i <package>" installs the package
// through Installer (see Installer.cs) with the NAME=VALUE properties that follow; "/l*vx <file>"
// names a log; other switches (/quiet, /norestart) are taken as given. The exit code is the result.
using System;
using System.Collections.Generic;

namespace WindowsInstaller
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string package = null;
            string log = null;
            List<string> properties = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].Equals("/i", StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
                {
                    package = args[++i];
                }
                else if (args[i].StartsWith("/l", StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
                {
                    log = args[++i];
                }
                else if (!args[i].StartsWith("/"))
                {
                    properties.Add(args[i]);
                }
            }
            if (package == null)
            {
                Console.Error.WriteLine("Usage: msiexec /i <package> [/quiet] [/norestart] [/l*vx <log>] [NAME=VALUE ...]");
                return 1639;
            }
            return Installer.Install(package, string.Join(" ", properties), log);
        }
    }
}

/*
 * Static helpers for the setup bootstrapper: they read a setting from config.ini in the working
 * directory, pick the install language from the command line, locate installer files across
 * several candidate folders, run a helper executable chosen by OS bitness, and decide which UI
 * Automation update package the running Windows version needs. GetFilePath is the shared lookup
 * that FillCorrectRegistrySetting builds on. Several helpers resolve paths against the current
 * working directory, so their results depend on where the process was started. Failures are
 * handled differently per method: some throw, while others are swallowed and become false or a
 * trace line.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Security.Principal;
using System.Runtime.InteropServices;
using SharpSetup.Base;
using System.Reflection;
using System.Configuration;

namespace Gui
{
    /// <summary>
    /// Třída obsahující pomocné metody pro Bootstappera.
    /// </summary>
    internal static class Helper
    {
        //importy pro čtení z ini souboru
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern uint GetPrivateProfileString(
        string lpAppName,
        string lpKeyName,
        string lpDefault,
        StringBuilder lpReturnedString,
        uint nSize,
        string lpFileName);

        /// <summary>
        /// Metoda pro načtení vlastnosti(jména souboru insalátoru) z INIčka.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public static string GetPropertyFromIniFile(string propertyName)
        {
            // Vstupní a výstupní parametry pro načtení
            StringBuilder lpReturnedString = new StringBuilder(1000);

            //načtení ze souboru
            string filePath = Path.Combine(Directory.GetCurrentDirectory(), "config.ini");
            // If the kernel32 import cannot be bound, the call fails with a TypeLoadException
            // subtype (DllNotFoundException and EntryPointNotFoundException both derive from it).
            // The managed reader in the catch is then used with the same section, key, default and
            // file.
            try
            {
                // The section name is fixed, and the empty default means a missing key leaves the
                // buffer empty. Only 260 characters are requested even though the buffer holds
                // 1000, so longer values come back cut short.
                GetPrivateProfileString(
                        "DRARONIA-SETUP",
                        propertyName,
                        "",
                        lpReturnedString,
                        260,
                        filePath);
            }
            catch (TypeLoadException)
            {
                // kernel32 is Windows only (Mono throws EntryPointNotFound/DllNotFound): the
                // stand-in reads the same INI file.
                Kernel32.PrivateProfile.GetPrivateProfileString("DRARONIA-SETUP", propertyName, "", lpReturnedString, 260, filePath);
            }

            string result = lpReturnedString.ToString();
            // An empty value and a missing key look the same here, and both raise a bare
            // Exception, so callers cannot tell which setting was absent.
            if (String.IsNullOrEmpty(result))
            {
                throw new Exception();
            }
            return result;
        }


        public static string GetLanguage(string[] args)
        {
            //Prvni paramter bude jazik instalace
            string language = "cs-CZ";
            // Only the first argument is considered, and one containing '=' is treated as an
            // option rather than a culture name. For example, {"en-US"} yields en-US, while
            // {"lang=en-US"} or an empty array yields cs-CZ.
            if (args.Length > 0)
            {
                if (!args[0].Contains("=")) language = args[0];
            }
            return language;
        }




        /// <summary>
        /// Metoda pro získání cesty k insalátoru.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string GetFilePath(string fileName)
        {
            string filepath = null;

            string currentDirectory = Directory.GetCurrentDirectory();
            string prerequisiteDirectory = DataStore.Instance.BaseDirectoryPath;

            string normalFilePath = Path.Combine(currentDirectory, fileName);
            string normalFilePathPrereq = Path.Combine(currentDirectory, Path.Combine("Prerequisites", fileName));

            string prerequisiteFilePath = Path.Combine(prerequisiteDirectory, fileName);
            string prerequisiteFilePathPrereq = Path.Combine(prerequisiteDirectory, Path.Combine("Prerequisites", fileName));
            string prerequisiteFilePathMSI = Path.Combine(prerequisiteDirectory, Path.Combine("msi", fileName));

            // Candidates are tried in a fixed order: the working directory, its Prerequisites
            // subfolder, the DataStore base directory, then that directory's Prerequisites and msi
            // subfolders. The first file that exists wins, so a copy beside the working directory
            // shadows one in the base directory.
            if (File.Exists(normalFilePath)) // Předpokládaný výskyt př. instalace v IZ medii 
            {
                filepath = normalFilePath;
            }
            else if (File.Exists(normalFilePathPrereq)) // Předpokládaný výskyt př. instalace v IZ medii 
            {
                filepath = normalFilePathPrereq;
            }
            else if (File.Exists(prerequisiteFilePath)) // Předpokládaný výskyt př. instalace v NW lokaci
            {
                filepath = prerequisiteFilePath;
            }
            else if (File.Exists(prerequisiteFilePathPrereq)) // Předpokládaný výskyt př. instalace v NW lokaci
            {
                filepath = prerequisiteFilePathPrereq;
            }
            else if (File.Exists(prerequisiteFilePathMSI)) // Ještě jedna možnost pro NW lokaci
            {
                filepath = prerequisiteFilePathMSI;
            }
            else // pokud náhodou complete verze a spuštěná z podadresáře nebo jiného umístění, najděme pro jistotu insalátor
            {
                try // pokud nenajdu, skončit
                {
                    // As a last resort, every folder below the parent of the base directory is
                    // searched and the first hit is taken. No match makes the [0] index throw, and
                    // that, like a null parent or an access error, is rethrown as
                    // FileNotFoundException carrying the file name.
                    string current = Directory.GetParent(prerequisiteDirectory).ToString();
                    filepath = Directory.GetFiles(current, fileName, SearchOption.AllDirectories)[0];
                }
                catch (Exception ex)
                {
                    throw new FileNotFoundException(fileName,ex);
                }
            }
            return filepath;
        }




        /// <summary>
        /// Metoda pro nastavení správného registru.
        /// </summary>
        public static void FillCorrectRegistrySetting()
        {
            try
            {
                string fileName = "Deployment_Bootstrapper_Helper_Unmanaged.exe";

                // The helper sits under an x86 or x64 subfolder chosen by the operating system's
                // bitness, and that relative path then goes through GetFilePath's full search
                // order.
                if (!SetupHelper.Is64BitOperatingSystem())
                {
                    fileName = GetFilePath(Path.Combine("x86", fileName));
                }
                else
                {
                    fileName = GetFilePath(Path.Combine("x64", fileName));
                }

                using (Process process = new Process())
                {
                    process.StartInfo.FileName = fileName;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    // The process starts without a window, and the call blocks until it exits; its
                    // exit code is never read.
                    process.Start();
                    process.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a helper that GetFilePath cannot find, is only traced and
                // does not reach the caller.
                Trace.WriteLine(ex.ToString());
            }

        }



        /// <summary>
        /// Metoda pro získání cesty k balíčku KB971513.
        /// </summary>
        /// <param name="KB971513filePath"></param>
        /// <returns></returns>
        public static bool GetKB971513Package(out string KB971513filePath)
        {
            KB971513filePath = null;

            // A package is chosen only when the UI Automation object cannot be created; when it
            // can, the method returns false with a null path.
            if (!TestInstalledUIA3())
            {
                //WindowsXP
                if (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor == 1)
                {
                    if (IsCzechSystem())
                    {
                        KB971513filePath = "WindowsXP-KB971513-x86-CSY.exe";
                    }
                    else
                    {
                        KB971513filePath = "WindowsXP-KB971513-x86-ENU.exe";
                    }
                }
                else if (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor == 2)
                {
                    if (!SetupHelper.Is64BitOperatingSystem())
                    {
                        if (IsCzechSystem())
                        {
                            KB971513filePath = "WindowsServer2003-KB971513-x86-CSY.exe";
                        }
                        else
                        {
                            KB971513filePath = "WindowsServer2003-KB971513-x86-ENU.exe";
                        }
                    }
                    else
                    {
                        // On 64-bit 5.2 systems only the English package is used, whatever the UI
                        // language.
                        KB971513filePath = "WindowsServer2003-KB971513-x64-ENU.exe";
                    }
                }
                // Win Vista, Win Server 2008
                else if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 0)
                {
                    if (!SetupHelper.Is64BitOperatingSystem())
                    {
                        KB971513filePath = "Windows6.0-KB971513-x86.msu";
                    }
                    else
                    {
                        KB971513filePath = "Windows6.0-KB971513-x64.msu";
                    }
                }
                else
                {
                    // Any other Windows version gets no package, so the method returns false and
                    // the path stays null.
                    return false;
                }

                string currentDirectory = Directory.GetCurrentDirectory();

                // The bare file name becomes <working directory>\KB971513\<name>; for example, a
                // 64-bit 6.0 system gets Windows6.0-KB971513-x64.msu there. The method returns
                // true without checking that the file exists.
                KB971513filePath = Path.Combine(currentDirectory, Path.Combine("KB971513", KB971513filePath));
                return true;
            }

            return false;
        }



        /// <summary>
        /// Metoda pro zjištění zda jsoudy systémové nastavení česky.
        /// </summary>
        /// <returns></returns>
        private static bool IsCzechSystem()
        {
            // InstalledUICulture is the language Windows was installed with, not the current
            // user's setting, and only an exact cs-CZ match counts as Czech.
            return System.Globalization.CultureInfo.InstalledUICulture.Name == "cs-CZ";
        }




        /// <summary>
        /// Metoda pro zjištění ty jestli je nainstalovaná UI automatizace.
        /// </summary>
        /// <returns></returns>
        private static bool TestInstalledUIA3()
        {
            try
            {
                // Creating the COM object succeeds only when the UI Automation client is
                // registered. Any exception, not just a COM error, is read as not installed.
                UIAutomationClient.CUIAutomationClass automation = new UIAutomationClient.CUIAutomationClass();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }



        /// <summary>
        /// Metoda pro zjištění zda se jedná o free verzi.
        /// </summary>
        /// <returns></returns>
        public static bool IsFreeLicence()
        {

            try
            {
                var configuration = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
                // A missing IsFreeLicence key makes the indexer return null, so the Value access
                // throws; a value Boolean.Parse rejects also throws. Both cases end in false, so
                // only a parseable true enables the free licence.
                return Boolean.Parse(configuration.AppSettings.Settings["IsFreeLicence"].Value);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

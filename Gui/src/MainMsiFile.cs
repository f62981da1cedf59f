/*
 * Reads properties from the installer's main MSI package, choosing the x64 or x86 file by whether
 * the operating system is 64-bit. Each property read opens the package through the shared
 * MsiConnection, reads one value and closes the connection again. Calls are therefore independent,
 * but each one reopens the file.
 */
namespace Gui
{
    internal static class MainMsiFile
    {
        public static string GetFilePathX86()
        {
            return Helper.GetFilePath("OptimUser_x86.msi");
        }

        public static string GetFilePathX64()
        {
            return Helper.GetFilePath("OptimUser_x64.msi");
        }

        public static string GetFilePath()
        {
            string filePath;
            if (SharpSetup.Base.SetupHelper.Is64BitOperatingSystem())
            {
                filePath = GetFilePathX64();
            }
            else
            {
                filePath = GetFilePathX86();
            }

            return filePath;
        }

        public static string GetVersion()
        {
            return GetPropertyValue("ProductVersion");
        }

        public static string GetInstallLocation()
        {
            return GetPropertyValue("INSTALLLOCATION");
        }

        public static string GetLicenceNumber()
        {
            return GetPropertyValue("LICENCE_NUMBER");
        }

        public static string GetPropertyValue(string propertyName)
        {
            try
            {
                // The finally block closes the connection even if opening or reading throws, so an
                // exception reaches the caller with no package left open.
                SharpSetup.Base.MsiConnection.Instance.Open(GetFilePath(), false);
                SharpSetup.Base.SetupHelper.ApplyMsiProperties();

                return SharpSetup.Base.MsiConnection.Instance.GetProperty(propertyName);
            }
            finally
            {
                SharpSetup.Base.MsiConnection.Instance.CloseCurrent();
            }
        }
    }
}

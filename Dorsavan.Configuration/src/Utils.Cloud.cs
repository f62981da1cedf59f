using System;
using System.Text;

namespace Dorsavan.Configuration
{
    public static partial class Utils
    {
        /// <summary>
        /// Opens a setting kept protected at rest (the cloud keys and bucket names of
        /// configuration.cloud and configuration.webCategories): the protected form is the Base64
        /// of the UTF-8 text, as SensitiveByteArray.ToProtectedString keeps its data, so a value
        /// protected on the master opens on every computer it is handed to.
        /// </summary>
        public static string Unprotect(string protectedValue)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(protectedValue));
        }
    }
}

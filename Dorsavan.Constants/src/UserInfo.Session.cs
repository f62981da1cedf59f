using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Dorsavan.Constants.Wcf;

namespace Dorsavan.Constants
{
    /// <summary>
    /// The user of this process's session, and the account of a SID.
    /// </summary>
    public static partial class UserInfo
    {
        private const int WTS_USER_NAME = 5;
        private const int WTS_DOMAIN_NAME = 7;

        [DllImport("wtsapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool WTSQuerySessionInformation(IntPtr hServer, int sessionId, int infoClass, out IntPtr buffer, out int bytesReturned);

        [DllImport("wtsapi32.dll")]
        private static extern void WTSFreeMemory(IntPtr memory);

        /// <summary>
        /// The SID of the user logged on in the session this process runs in. Mono has no sessions:
        /// there it is the SID of the user running the process.
        /// </summary>
        public static string GetUserSidBySessionId()
        {
            if (WcfObject.IsMono)
            {
                return GetUserSid("", Environment.UserName);
            }
            int sessionId = Process.GetCurrentProcess().SessionId;
            return GetUserSid(QuerySession(sessionId, WTS_DOMAIN_NAME), QuerySession(sessionId, WTS_USER_NAME));
        }

        public static string GetUserNameBySid(string sid)
        {
            if (WcfObject.IsMono)
            {
                return File.ReadAllLines("/etc/passwd").Select(l => l.Split(':')).First(f => "S-1-22-1-" + f[2] == sid)[0];
            }
            string account = new SecurityIdentifier(sid).Translate(typeof(NTAccount)).Value;
            return account.Substring(account.IndexOf('\\') + 1);
        }

        /// <summary>
        /// The domain of the account of sid; under Mono the accounts are this computer's.
        /// </summary>
        public static string GetUserDomainBySid(string sid)
        {
            if (WcfObject.IsMono)
            {
                return Environment.MachineName;
            }
            string account = new SecurityIdentifier(sid).Translate(typeof(NTAccount)).Value;
            int index = account.IndexOf('\\');
            return index < 0 ? "" : account.Substring(0, index);
        }

        private static string QuerySession(int sessionId, int infoClass)
        {
            IntPtr buffer;
            int bytes;
            if (!WTSQuerySessionInformation(IntPtr.Zero, sessionId, infoClass, out buffer, out bytes))
            {
                throw new System.ComponentModel.Win32Exception();
            }
            try
            {
                return Marshal.PtrToStringUni(buffer);
            }
            finally
            {
                WTSFreeMemory(buffer);
            }
        }
    }
}

using System.IO;
using System.Linq;
using System.Security.Principal;
using Dorsavan.Constants.Wcf;

namespace Dorsavan.Constants
{
    /// <summary>
    /// Account data of the users of this computer (partial: each caller's members in their own file).
    /// </summary>
    public static partial class UserInfo
    {
        /// <summary>
        /// The SID of the account domain\name, or of name alone when the domain is empty. Mono cannot
        /// look accounts up, so there a user's SID is the one Samba gives a Unix user: S-1-22-1-{uid}.
        /// </summary>
        public static string GetUserSid(string domain, string name)
        {
            if (WcfObject.IsMono)
            {
                return "S-1-22-1-" + File.ReadAllLines("/etc/passwd").Select(l => l.Split(':')).First(f => f[0] == name)[2];
            }
            NTAccount account = string.IsNullOrEmpty(domain) ? new NTAccount(name) : new NTAccount(domain, name);
            return account.Translate(typeof(SecurityIdentifier)).Value;
        }
    }
}

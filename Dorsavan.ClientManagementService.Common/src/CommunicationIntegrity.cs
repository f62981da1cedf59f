/*
 * Produces a base64 SHA-256 token over a workstation's communication password, optional data, the
 * workstation's bytes and an event parameter. The string overload base64-decodes the password and
 * then calls the byte overload, which does all the hashing.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using Dorsavan.AppEvents;

namespace Dorsavan.ClientManagementService
{
    public static class CommunicationIntegrity
    {
        /// <param name="comunicationPassword">heslo kodovane v base64</param>
        public static string GetIntegrity(string comunicationPassword, byte[] waDataPart, Configuration.Computer.Workstation workstation, AppEvents.Parameter param)
        {
            // A null password is passed on as null, so the byte overload raises its
            // missing-password error instead of Convert failing here.
            byte[] comPassword = comunicationPassword == null ? null : Convert.FromBase64String(comunicationPassword);
            return GetIntegrity(comPassword, waDataPart, workstation, param);
        }

        public static string GetIntegrity(byte[] comunicationPassword, byte[] waDataPart, Configuration.Computer.Workstation workstation, AppEvents.Parameter param)
        {
            string ret = string.Empty;
            if (comunicationPassword == null) throw new InvalidOperationException("Pro stanici neni ulozeno komunikacni heslo. Nejprve je potreba zavolat NewCommunicationSecurity");

            if (waDataPart == null)
                waDataPart = new byte[0];

            // The field order is part of the token: password, data, workstation bytes, then
            // parameter bytes. Reordering them changes every result.
            byte[] toHash = Constants.Utils.ConcatArrays<byte>(comunicationPassword, waDataPart, workstation.GetBytes(), param.ToBytes());
            using (var sha256 = SHA256.Create())
            {
                byte[] hash = sha256.ComputeHash(toHash);
                // The 32 hash bytes encode to a 44-character base64 string.
                ret = Convert.ToBase64String(hash);
            }

            return ret;
        }
    }
}

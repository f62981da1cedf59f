// Stand-in for kernel32!GetPrivateProfileString (Windows INI reading; Mono has no such entry
// point). Same arguments and result: the value of lpKeyName in section [lpAppName] of lpFileName,
// else lpDefault, cut to nSize - 1 characters; returns the number of characters copied.
using System;
using System.IO;
using System.Text;

namespace Kernel32
{
    public static class PrivateProfile
    {
        public static uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault,
            StringBuilder lpReturnedString, uint nSize, string lpFileName)
        {
            string value = lpDefault ?? "";
            if (File.Exists(lpFileName))
            {
                string section = null;
                foreach (string rawLine in File.ReadAllLines(lpFileName))
                {
                    string line = rawLine.Trim();
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        section = line.Substring(1, line.Length - 2).Trim();
                        continue;
                    }
                    int index = line.IndexOf('=');
                    if (index > 0 && string.Equals(section, lpAppName, StringComparison.OrdinalIgnoreCase)
                        && string.Equals(line.Substring(0, index).Trim(), lpKeyName, StringComparison.OrdinalIgnoreCase))
                    {
                        value = line.Substring(index + 1).Trim();
                        break;
                    }
                }
            }
            if (value.Length > nSize - 1)
            {
                value = value.Substring(0, (int)nSize - 1);
            }
            lpReturnedString.Clear();
            lpReturnedString.Append(value);
            return (uint)value.Length;
        }
    }
}

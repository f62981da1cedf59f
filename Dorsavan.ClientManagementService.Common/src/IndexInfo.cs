/*
 * Describes an index file by the date in its parent directory name and the number in its file
 * name. Parse splits the path, reads the date with a regex on the directory and the number with a
 * regex on the file name, and returns both with the full path.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Dorsavan.ClientManagementService
{
    public class IndexInfo
    {
        public string IndexFileName { get; set; }
        public DateTime Date { get; set; }
        public int Nr { get; set; }

        public override string ToString()
        {
            return string.Format("IndexFileName = {0}, Date = {1}, Nr = {2}", this.IndexFileName, this.Date, this.Nr);
        }

        public static IndexInfo Parse(string fileName)
        {
            string path = Path.GetDirectoryName(fileName);
            DateTime date = DateTime.MinValue;
            // If the directory does not end in a valid date, the error is only logged and Date
            // stays DateTime.MinValue. A bad number is not caught here.
            try
            {
                date = ParseDateFromPath(path);
            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }
            string fn = Path.GetFileName(fileName);
            int nr = ParseNrFromFileName(fn);

            return new IndexInfo()
            {
                IndexFileName = fileName,
                Date = date,
                Nr = nr
            };
        }

        private static DateTime ParseDateFromPath(string pathPart)
        {
            // Only a final directory named like yyyy-MM-dd matches (after "\" or, under Mono, "/");
            // otherwise the groups are empty and int.Parse throws, which Parse catches.
            Regex rgx = new Regex("[\\\\/](?<year>\\d{4})-(?<month>\\d{2})-(?<day>\\d{2})$");
            Match m = rgx.Match(pathPart);
            int year = int.Parse(m.Groups["year"].Value);
            int month = int.Parse(m.Groups["month"].Value);
            int day = int.Parse(m.Groups["day"].Value);
            // Digits that match can still be out of range, such as month 13. That throws from the
            // DateTime constructor, and Parse catches it.
            return new DateTime(year, month, day);
        }

        private static int ParseNrFromFileName(string fileNamePart)
        {
            // The dots are unescaped and match any character. For "a.12.index.xml" the group
            // captures 12. With no match or no digits the group is empty, and int.Parse throws to
            // the caller.
            Regex rgx = new Regex(string.Format(".(?<nr>\\d*).index.({0}|{1})", "xml", "tmpXml"));
            Match m = rgx.Match(fileNamePart);
            return int.Parse(m.Groups["nr"].Value);
        }

        private static void WriteLog(params object[] args)
        {
            Constants.LogUtils.WriteLog("IndexInfo", args);
        }
    }
}

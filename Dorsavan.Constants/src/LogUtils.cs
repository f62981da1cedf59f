using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Dorsavan.Constants
{
    /// <summary>
    /// Local developer trace log: one trace line per call, never throwing.
    /// </summary>
    public static class LogUtils
    {
        /// <summary>
        /// The settings pool of the running program, assigned by the hosts before any WriteLog.
        /// </summary>
        public static ILowLevelConfigurationPool ConfigurationPool { get; set; }

        public static void WriteLog(string source, params object[] args)
        {
            try
            {
                string text = args == null ? string.Empty : string.Join(" ", args.Select(a => a == null ? "null" : a.ToString()));
                Trace.WriteLine(string.Format("{0} [{1}] {2}: {3}", DateTime.Now.ToLogFormat(), Thread.CurrentThread.ManagedThreadId, source, text));
            }
            catch
            {
            }
        }

        /// <summary>
        /// The form whose flag asks for the line to be written whatever the trace's setting; this
        /// trace has no setting, so every line is written.
        /// </summary>
        public static void WriteLog(string source, bool force, params object[] args)
        {
            WriteLog(source, args);
        }

        /// <summary>
        /// Formats the time in the time format of the log files, e.g. "2024-01-05 13:07:09.042".
        /// </summary>
        public static string ToLogFormat(this DateTime value)
        {
            return value.ToString(Common.LOG_TIME_FORMAT, CultureInfo.InvariantCulture);
        }
    }
}

using System;
using System.Collections.Generic;
using Dorsavan.AppEvents;
using Dorsavan.AppLog;
using Dorsavan.Constants;

namespace Dorsavan.Utils
{
    /// <summary>
    /// Logging for the log server itself, which cannot report to itself over WCF: errors go to the
    /// local lost file (AppLogClient.LogLost).
    /// </summary>
    public static class LogUtils
    {
        public static void LogLost(Exception ex)
        {
            LogLost(ex, false);
        }

        public static void LogLost(Exception ex, bool unhandled)
        {
            try
            {
                List<Property> properties = GetCommonEventProperties();
                properties.Add(new Property(PropertyName.ExceptionMessage, ex.Message ?? string.Empty));
                properties.Add(new Property(PropertyName.ExceptionType, ex.GetType().FullName));
                properties.Add(new Property(PropertyName.ExceptionStack, ex.ToString()));
                properties.Add(new Property(PropertyName.ExceptionUnhandled, unhandled));
                AppLogClient.LogLost(new AppEvent(AppEventType.AppLogEvent, 0, null, properties.ToArray()));
            }
            catch (Exception failure)
            {
                Dorsavan.Constants.LogUtils.WriteLog("LogUtils", failure);
            }
        }

        public static List<Property> GetCommonEventProperties()
        {
            return AppLogClient.GetCommonEventProperties();
        }

        /// <summary>
        /// A logger that writes the exceptions to the lost file.
        /// </summary>
        public static ILogger GetLogger()
        {
            return new LostLogger();
        }

        private class LostLogger : ILogger
        {
            public void LogException(Exception ex)
            {
                LogLost(ex);
            }

            public void LogException(Exception ex, string stackTrace)
            {
                LogLost(ex);
            }

            public void LogException(Exception ex, bool unhandled)
            {
                LogLost(ex, unhandled);
            }

            public void LogException(Exception ex, string stackTrace, bool unhandled)
            {
                LogLost(ex, unhandled);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Dorsavan.AppEvents;
using Dorsavan.Configuration.Provider;
using Dorsavan.Constants;
using Dorsavan.Constants.Wcf;

namespace Dorsavan.AppLog
{
    /// <summary>
    /// Client of the log server: every service and plug-in reports its events through it. An event
    /// that cannot reach the server is written to the local "lost" file instead, and nothing here
    /// throws for an unreachable server.
    /// </summary>
    public class AppLogClient : IDisposable
    {
        /// <summary>
        /// Seconds a quick exception report waits for the log server to run.
        /// </summary>
        private const int QUICK_SEND_TIMEOUT = 1;

        /// <summary>
        /// Size of the messages the log server takes (LogServer.HOST_MESSAGE_SIZE).
        /// </summary>
        public const int MESSAGE_SIZE = 2 * 1024 * 1024;

        private WcfFactory<ILogServerService> _factory;

        public AppLogClient()
        {
            _factory = WcfObject.GetFactory(new ChannelFactory<ILogServerService>(
                WcfObject.GetLocalBinding(MESSAGE_SIZE),
                new EndpointAddress(WcfObject.GetLocalAddress("LogServerService", WcfObject.LOG_SERVER_PORT))));
        }

        public void SendEvent(AppEvent appEvent)
        {
            SendEvent(appEvent, Common.SERVICE_START_LIMIT);
        }

        /// <summary>
        /// Waits at most timeoutSeconds for the log server to run, then sends the event; when the
        /// server does not run or the call fails, the event goes to the lost file.
        /// </summary>
        public void SendEvent(AppEvent appEvent, int timeoutSeconds)
        {
            if (!WaitForLogServer(timeoutSeconds))
            {
                LogLost(appEvent);
                return;
            }
            try
            {
                using (WcfObject<ILogServerService> channel = _factory.CreateChannel())
                {
                    channel.Base.ReceiveEvent(appEvent);
                }
            }
            catch (Exception ex)
            {
                WriteLog("SendEvent()", ex);
                LogLost(appEvent);
            }
        }

        /// <summary>
        /// Sends an application event with the common properties of this process.
        /// </summary>
        public void SendAppEvent(int id, XmlProperty xmlProperty, params Property[] properties)
        {
            SendEvent(CreateEvent(AppEventType.App, id, xmlProperty, properties));
        }

        /// <summary>
        /// Asks the server to write its buffered events of the type and id to disk.
        /// </summary>
        public void FlushData(AppEventType eventType, int eventId)
        {
            if (!WaitForLogServer(QUICK_SEND_TIMEOUT))
            {
                return;
            }
            try
            {
                using (WcfObject<ILogServerService> channel = _factory.CreateChannel())
                {
                    channel.Base.FlushData(eventType, eventId);
                }
            }
            catch (Exception ex)
            {
                WriteLog("FlushData()", ex);
            }
        }

        /// <summary>
        /// Creates a WA event without a time: the callers send such an event again and again, and
        /// the log server stamps each one with the time it arrives.
        /// </summary>
        public static AppEvent CreateWaEvent(int id, XmlProperty xmlProperty, params Property[] properties)
        {
            AppEvent appEvent = CreateEvent(AppEventType.Wa, id, xmlProperty, properties);
            appEvent.PropertyCollection.RemoveAll(property => property.Name == PropertyName.Time);
            return appEvent;
        }

        public static void QuickSendException(Exception ex)
        {
            QuickSendException(ex, null, false, QUICK_SEND_TIMEOUT);
        }

        public static void QuickSendException(Exception ex, params Property[] properties)
        {
            QuickSendException(ex, properties, false, QUICK_SEND_TIMEOUT);
        }

        public static void QuickSendException(Exception ex, bool unhandled)
        {
            QuickSendException(ex, null, unhandled, QUICK_SEND_TIMEOUT);
        }

        public static void QuickSendException(Exception ex, int timeoutSeconds)
        {
            QuickSendException(ex, null, false, timeoutSeconds);
        }

        /// <summary>
        /// A logger that reports the exceptions through QuickSendException.
        /// </summary>
        public static ILogger GetLogger()
        {
            return new Logger();
        }

        /// <summary>
        /// Time, computer, process, thread, session, user and module of the calling process.
        /// </summary>
        public static List<Property> GetCommonEventProperties()
        {
            Process process = Process.GetCurrentProcess();
            return new List<Property>
            {
                new Property(PropertyName.Time, DateTime.Now),
                new Property(PropertyName.ComputerName, Environment.MachineName),
                new Property(PropertyName.ProcessName, process.ProcessName),
                new Property(PropertyName.ProcessId, process.Id),
                new Property(PropertyName.ThreadId, Thread.CurrentThread.ManagedThreadId),
                new Property(PropertyName.SessionId, process.SessionId),
                new Property(PropertyName.UserName, Environment.UserName),
                new Property(PropertyName.UserLogon, Environment.UserDomainName + "\\" + Environment.UserName),
                new Property(PropertyName.ModuleName, AppDomain.CurrentDomain.FriendlyName)
            };
        }

        /// <summary>
        /// Appends the event to RootPath\Lost\AppLog\yyyy-MM-dd\lostAppEvents.txt, one file per
        /// local day.
        /// </summary>
        public static void LogLost(AppEvent appEvent)
        {
            try
            {
                string path = Path.Combine(new ConfigurationProvider().Local.LogServerDatabase.RootPath.GetValue(), "Lost", "AppLog", DateTime.Now.ToString("yyyy-MM-dd"));
                Directory.CreateDirectory(path);
                File.AppendAllText(Path.Combine(path, "lostAppEvents.txt"), Dorsavan.AppEvents.Utils.SerializeAppEvent(appEvent) + Environment.NewLine);
            }
            catch (Exception ex)
            {
                WriteLog("LogLost()", ex);
            }
        }

        public void Dispose()
        {
            if (_factory != null)
            {
                _factory.Dispose();
                _factory = null;
            }
        }

        private static AppEvent CreateEvent(AppEventType type, int id, XmlProperty xmlProperty, Property[] properties)
        {
            List<Property> all = GetCommonEventProperties();
            if (properties != null)
            {
                all.AddRange(properties);
            }
            return new AppEvent(type, id, xmlProperty, all.ToArray());
        }

        private static void QuickSendException(Exception ex, Property[] properties, bool unhandled, int timeoutSeconds)
        {
            try
            {
                var exceptionProperties = new List<Property>
                {
                    new Property(PropertyName.ExceptionMessage, ex.Message ?? string.Empty),
                    new Property(PropertyName.ExceptionSource, ex.Source ?? string.Empty),
                    new Property(PropertyName.ExceptionTargetSite, ex.TargetSite == null ? string.Empty : ex.TargetSite.ToString()),
                    new Property(PropertyName.ExceptionType, ex.GetType().FullName),
                    new Property(PropertyName.ExceptionStack, ex.StackTrace ?? string.Empty),
                    new Property(PropertyName.ExceptionInner, ex.InnerException == null ? string.Empty : ex.InnerException.ToString()),
                    new Property(PropertyName.ExceptionUnhandled, unhandled),
                    new Property(PropertyName.ExceptionCatchStackTrace, Environment.StackTrace)
                };
                StackFrame[] frames = new StackTrace(1, false).GetFrames() ?? new StackFrame[0];
                string[] frameNames = { PropertyName.StackFrame0, PropertyName.StackFrame1, PropertyName.StackFrame2 };
                for (int i = 0; i < frameNames.Length && i < frames.Length; i++)
                {
                    exceptionProperties.Add(new Property(frameNames[i], frames[i].GetMethod() == null ? string.Empty : frames[i].GetMethod().ToString()));
                }
                if (properties != null)
                {
                    exceptionProperties.AddRange(properties.Where(p => p != null));
                }
                using (var client = new AppLogClient())
                {
                    client.SendEvent(CreateEvent(AppEventType.AppLogEvent, 0, null, exceptionProperties.ToArray()), timeoutSeconds);
                }
            }
            catch (Exception failure)
            {
                WriteLog("QuickSendException()", failure);
            }
        }

        private static bool WaitForLogServer(int timeoutSeconds)
        {
            var serviceState = new ServiceState.ServiceState();
            return serviceState.IsRunning(ServiceName.DORSAVAN_LOG_SERVER)
                || (timeoutSeconds > 0 && serviceState.WaitForStart(ServiceName.DORSAVAN_LOG_SERVER, timeoutSeconds));
        }

        private static void WriteLog(params object[] args)
        {
            LogUtils.WriteLog("AppLogClient", args);
        }

        private class Logger : ILogger
        {
            public void LogException(Exception ex)
            {
                QuickSendException(ex);
            }

            public void LogException(Exception ex, string stackTrace)
            {
                QuickSendException(ex, new Property(PropertyName.ExceptionCatchStackTrace, stackTrace ?? string.Empty));
            }

            public void LogException(Exception ex, bool unhandled)
            {
                QuickSendException(ex, unhandled);
            }

            public void LogException(Exception ex, string stackTrace, bool unhandled)
            {
                QuickSendException(ex, new[] { new Property(PropertyName.ExceptionCatchStackTrace, stackTrace ?? string.Empty) }, unhandled, QUICK_SEND_TIMEOUT);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using Dorsavan.AppEvents;
using Dorsavan.AppLog;
using Dorsavan.Constants;
using Dorsavan.Constants.Wcf;
using Dorsavan.PauseMonitor;
using Xunit;

namespace Dorsavan.Tests.Plugins
{
    /// <summary>
    /// PauseMonitor's pause events, as its poll loop builds them from an idle time (the loop itself
    /// needs user32's GetLastInputInfo, which Mono lacks), sent to a log server double.
    /// </summary>
    public class PauseMonitorTests : IDisposable
    {
        /// <summary>
        /// A host given a service instance needs InstanceContextMode.Single. Multiple lets calls
        /// run concurrently, which is why Events is locked.
        /// </summary>
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
        private class LogServerDouble : ILogServerService
        {
            public readonly List<AppEvent> Events = new List<AppEvent>();

            public void ReceiveEvent(AppEvent appEvent)
            {
                // Calls can arrive on several threads at once, so each add takes the list's lock.
                lock (Events) Events.Add(appEvent);
            }

            /// <summary>
            /// Flushes are ignored; only received events are checked.
            /// </summary>
            public void FlushData(AppEventType eventType, int eventId)
            {
            }
        }

        private readonly LogServerDouble _logServer = new LogServerDouble();
        private readonly ServiceHost _host;

        public PauseMonitorTests()
        {
            // No base addresses, because the endpoint below has the absolute local address.
            _host = new ServiceHost(_logServer, new Uri[0]);
            _host.AddServiceEndpoint(typeof(ILogServerService), WcfObject.GetLocalBinding(AppLogClient.MESSAGE_SIZE), WcfObject.GetLocalAddress("LogServerService", WcfObject.LOG_SERVER_PORT));
            _host.Open();
            // The log server is marked started only once the host is open. Dispose marks it
            // stopped before closing the host.
            new ServiceState.ServiceState().NotifyOfStart(ServiceName.DORSAVAN_LOG_SERVER);
        }

        public void Dispose()
        {
            new ServiceState.ServiceState().NotifyOfStop(ServiceName.DORSAVAN_LOG_SERVER);
            _host.Close();
        }

        [Fact]
        public void PausesReachTheLogServerAsWaEvents1005()
        {
            var plugin = new PauseMonitorPlugin();
            // LogPause is private and is looked up by its parameter list (start, end, continuous
            // flag). A changed signature leaves this null and the test fails on Invoke.
            MethodInfo logPause = typeof(PauseMonitorPlugin).GetMethod("LogPause", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(DateTime), typeof(DateTime), typeof(bool) }, null);
            DateTime start = new DateTime(2024, 3, 1, 10, 0, 0);

            // A five-minute pause: Cp.PausDura is 300000 ms, and Time is the pause's end,
            // 10:05:00.000.
            logPause.Invoke(plugin, new object[] { start, start.AddMinutes(5), true });
            // One minute and 500 ms gives 60500 ms. With the flag false, no Cp.Continuous property
            // is written.
            logPause.Invoke(plugin, new object[] { start.AddMinutes(5), start.AddMinutes(6).AddMilliseconds(500), false });

            Assert.Equal(2, _logServer.Events.Count);
            Assert.All(_logServer.Events, e => Assert.Equal(AppEventType.Wa, e.Type));
            Assert.All(_logServer.Events, e => Assert.Equal(1005, e.Id));
            Assert.All(_logServer.Events, e => Assert.Equal(UserInfo.GetUserSidBySessionId(), e.PropertyCollection.Get("Cp.UserSid").Value));
            Assert.Equal(new[] { "300000", "60500" }, _logServer.Events.Select(e => e.PropertyCollection.Get("Cp.PausDura").Value));
            Assert.Equal("2024-03-01 10:05:00.000", _logServer.Events[0].PropertyCollection.Get("Time").Value);
            Assert.Equal("True", _logServer.Events[0].PropertyCollection.Get("Cp.Continuous").Value);
            Assert.Null(_logServer.Events[1].PropertyCollection.Get("Cp.Continuous"));
        }

        [Fact]
        public void RunEndsWithTheReportedErrorWhereUser32IsMissing()
        {
            var plugin = new PauseMonitorPlugin();

            // Under Mono the poll loop fails on user32. The run must report that error as an
            // AppLogEvent and send no pause event.
            plugin.RunWrapper(null);

            Assert.DoesNotContain(_logServer.Events, e => e.Id == 1005);
            AppEvent reported = Assert.Single(_logServer.Events, e => e.Type == AppEventType.AppLogEvent);
            // Only the suffix is checked, so both DllNotFoundException and
            // EntryPointNotFoundException match.
            Assert.EndsWith("NotFoundException", reported.PropertyCollection.Get(PropertyName.ExceptionType).Value);
        }
    }
}

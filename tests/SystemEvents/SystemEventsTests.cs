using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using Dorsavan.AppEvents;
using Dorsavan.AppLog;
using Dorsavan.Configuration.Provider;
using Dorsavan.Constants;
using Dorsavan.Constants.Wcf;
using Dorsavan.SensMonitor;
using Dorsavan.SystemCommunication;
using Xunit;

// The tests of several areas share what is machine-wide here: the settings in HKLM (the log root),
// the local endpoints' fixed ports and the service states in the temp folder; run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dorsavan.Tests.SystemEvents
{
    /// <summary>
    /// The bus between the processes. There is no licence here, so the sends and the fan-out refuse;
    /// the delivery tests begin past those checks (SendEventIntern, RunParallel, ReceiveEventIntern).
    /// </summary>
    public class SystemEventsTests
    {
        private const string RUNNING = "DORSAVAN_RUNNING";
        private const string SUBSCRIPTION_SERVER = "DORSAVAN_SUBSCRIPTION_SERVER";
        /// <summary>
        /// The upper bound for waits that are expected to succeed; waits expected to time out use 1
        /// or 2 seconds because they always run to the end.
        /// </summary>
        private static readonly TimeSpan WAIT = TimeSpan.FromSeconds(10);

        /// <summary>
        /// The server's fan-out as it runs past its licence check.
        /// </summary>
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        private class PastLicenceCheckServer : SubscriptionServer, ISubscriptionServer
        {
            /// <summary>
            /// Listing ISubscriptionServer again on this class makes this explicit member the one
            /// the host calls in place of the base class's licence-checked receive.
            /// </summary>
            void IEventReceiver.ReceiveEvent(OperationEvent operationEvent)
            {
                RunParallel<OperationEvent>((proxy, opEvent) => proxy.ReceiveEvent(opEvent), operationEvent);
            }
        }

        /// <summary>
        /// A server that fails the first subscription request it gets.
        /// </summary>
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        private class RefusingOnceServer : PastLicenceCheckServer, ISubscriptionServer
        {
            /// <summary>
            /// No lock is needed: with InstanceContextMode.Single and WCF's default
            /// ConcurrencyMode.Single, calls on this instance run one at a time.
            /// </summary>
            private bool _refused;

            void ISubscriptionServer.SubscriptionRequest(string subscriptionId, object param)
            {
                if (!_refused)
                {
                    _refused = true;
                    // The client sees this as a fault, which is a CommunicationException; the test
                    // at 264 relies on that.
                    throw new InvalidOperationException("Not now.");
                }
                // An explicit interface member cannot be called by its simple name, so this calls
                // the inherited class method and does not recurse.
                SubscriptionRequest(subscriptionId, param);
            }
        }

        private class Receiver : IEventReceiver
        {
            public readonly List<OperationEvent> Events = new List<OperationEvent>();
            public readonly ManualResetEvent Received = new ManualResetEvent(false);
            public readonly ManualResetEvent Cancelled = new ManualResetEvent(false);
            /// <summary>
            /// Then runs before the event is recorded and Received is set, so a waiter on Received
            /// sees its effects done.
            /// </summary>
            public Action<OperationEvent> Then = e => { };

            public void ReceiveEvent(OperationEvent operationEvent)
            {
                Then(operationEvent);
                // Deliveries may arrive on several threads at once, so the list is only touched
                // under its lock.
                lock (Events) Events.Add(operationEvent);
                Received.Set();
            }

            public void CancelSubscription()
            {
                Cancelled.Set();
            }
        }

        /// <summary>
        /// With ConcurrencyMode.Multiple, calls can overlap, hence the locks in both methods.
        /// </summary>
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
        private class LogServerDouble : ILogServerService
        {
            public readonly List<AppEvent> Events = new List<AppEvent>();
            public readonly List<string> Flushes = new List<string>();
            /// <summary>
            /// Auto-reset: each WaitOne consumes one signal, so the loop at 338 waits once per
            /// event.
            /// </summary>
            public readonly AutoResetEvent Received = new AutoResetEvent(false);

            public void ReceiveEvent(AppEvent appEvent)
            {
                lock (Events) Events.Add(appEvent);
                Received.Set();
            }

            public void FlushData(AppEventType eventType, int eventId)
            {
                // Stored as "type;id" so the test at 346 can compare one string.
                lock (Flushes) Flushes.Add(eventType + ";" + eventId);
            }
        }

        private static ServiceHost Host(object service, Type contract, string path, int port, int size = 65536)
        {
            // There are no base addresses; the endpoint below carries the full local address.
            var host = new ServiceHost(service, new Uri[0]);
            // The size defaults to 65536; the log server host passes AppLogClient.MESSAGE_SIZE
            // instead.
            host.AddServiceEndpoint(contract, WcfObject.GetLocalBinding(size), WcfObject.GetLocalAddress(path, port));
            host.Open();
            return host;
        }

        private static ServiceHost HostSubscriptionServer(SubscriptionServer server)
        {
            ServiceHost host = Host(server, typeof(ISubscriptionServer), "SubscriptionServer", WcfObject.SUBSCRIPTION_SERVER_PORT);
            // The state is announced only after the endpoint is open.
            new ServiceState.ServiceState().NotifyOfStart(SUBSCRIPTION_SERVER);
            return host;
        }

        private static void Close(ServiceHost host, params string[] states)
        {
            foreach (string state in states)
            {
                // The states are withdrawn before the host closes, so nothing sees a running state
                // for a closed endpoint.
                new ServiceState.ServiceState().NotifyOfStop(state);
            }
            host.Close(TimeSpan.FromSeconds(1));
        }

        /// <summary>
        /// Points the log root at a new folder while the action runs and returns the folder.
        /// </summary>
        private static string WithLogRoot(Action<string> action)
        {
            // A new folder per call, so one left by an earlier run cannot satisfy an existence
            // check.
            string root = Path.Combine(Path.GetTempPath(), "dorsavan-sysevents-" + Guid.NewGuid().ToString("N"));
            using (new MachineSettings("local.logServerDatabase.rootPath"))
            {
                new ConfigurationProvider().Local.LogServerDatabase.RootPath.SetValue(root);
                action(root);
            }
            // The path is returned even if nothing created the folder; callers check
            // Directory.Exists.
            return root;
        }

        private static string LostFile(string root)
        {
            // Uses today's local date, so the send and this read must fall on the same day.
            return Path.Combine(root, "Lost\\All", DateTime.Now.ToString("yyyy-MM-dd"), "lostOperationEvents.txt");
        }

        [Fact]
        public void EventReachesEverySubscriberAndNoneAfterItsSubscriptionIsRemoved()
        {
            ServiceHost host = HostSubscriptionServer(new PastLicenceCheckServer());
            // Without the RUNNING state the send goes to the lost file instead, as the test at 277
            // shows.
            new ServiceState.ServiceState().NotifyOfStart(RUNNING);
            var first = new Receiver();
            var second = new Receiver();
            try
            {
                CommunicationFactory.GetForwarder().AddSubscription(first);
                CommunicationFactory.GetForwarder().AddSubscription(second);

                CommunicationFactory.SendEventIntern(new OperationEvent(3100, null, new Property("Cp.UserName", "jan")), 5);
                Assert.True(first.Received.WaitOne(WAIT) && second.Received.WaitOne(WAIT));
                Assert.Equal("jan", first.Events.Single().PropertyCollection.Single(p => p.Name == "Cp.UserName").Value);

                CommunicationFactory.GetForwarder().RemoveSubscription(first);
                // Reset before the next send, so the wait below can only be satisfied by the new
                // event.
                second.Received.Reset();
                CommunicationFactory.SendEventIntern(new OperationEvent(3101), 5);
                Assert.True(second.Received.WaitOne(WAIT));
                // first must still hold only the event it got before its removal.
                Assert.Single(first.Events);

                CommunicationFactory.GetForwarder().RemoveSubscription(second);
                second.Received.Reset();
                CommunicationFactory.SendEventIntern(new OperationEvent(3101), 5);
                Assert.False(second.Received.WaitOne(1000));
            }
            finally
            {
                // This runs even after the removal above, so removing an already removed
                // subscriber must not throw.
                CommunicationFactory.GetForwarder().RemoveSubscription(first);
                Close(host, RUNNING, SUBSCRIPTION_SERVER);
            }
        }

        [Fact]
        public void ASubscriberMayRemoveItsSubscriptionWhileAnEventIsDeliveredToIt()
        {
            ServiceHost host = HostSubscriptionServer(new PastLicenceCheckServer());
            new ServiceState.ServiceState().NotifyOfStart(RUNNING);
            var receiver = new Receiver();
            var removed = new ManualResetEvent(false);
            receiver.Then = e =>
            {
                // The removal runs inside the delivery to this same subscriber.
                CommunicationFactory.GetForwarder().RemoveSubscription(receiver);
                removed.Set();
            };
            try
            {
                CommunicationFactory.GetForwarder().AddSubscription(receiver);
                CommunicationFactory.SendEventIntern(new OperationEvent(3101), 5);
                Assert.True(removed.WaitOne(WAIT));
            }
            finally
            {
                CommunicationFactory.GetForwarder().RemoveSubscription(receiver);
                Close(host, RUNNING, SUBSCRIPTION_SERVER);
            }
        }

        [Fact]
        public void ASubscriberWhoseSubscriptionTheServerRefusedIsSubscribedWhenAddedAgain()
        {
            ServiceHost host = HostSubscriptionServer(new RefusingOnceServer());
            new ServiceState.ServiceState().NotifyOfStart(RUNNING);
            var receiver = new Receiver();
            try
            {
                // The first request is refused by RefusingOnceServer, so this add must fail.
                Assert.ThrowsAny<CommunicationException>(() => CommunicationFactory.GetForwarder().AddSubscription(receiver));

                // After the failed add, the forwarder must subscribe the same receiver again.
                CommunicationFactory.GetForwarder().AddSubscription(receiver);
                CommunicationFactory.SendEventIntern(new OperationEvent(3101), 5);
                Assert.True(receiver.Received.WaitOne(WAIT));
            }
            finally
            {
                CommunicationFactory.GetForwarder().RemoveSubscription(receiver);
                Close(host, RUNNING, SUBSCRIPTION_SERVER);
            }
        }

        [Fact]
        public void SendWhileTheSystemDoesNotRunIsWrittenToTheLostFile()
        {
            // RUNNING is not announced here, so the event is written to the lost file under the
            // temporary log root.
            string root = WithLogRoot(r => CommunicationFactory.SendEventIntern(new OperationEvent(3101, null, new Property("Cp.UserName", "jan")), 1));

            string[] lines = File.ReadAllLines(LostFile(root));
            Assert.Equal("<events>", lines[0]);
            Assert.Contains(lines, l => l.Contains("<Id>3101</Id>"));
            // The folder is deleted only when the assertions pass.
            Directory.Delete(root, true);
        }

        [Fact]
        public void WithoutLicenceTheSendsAndTheFanOutRefuse()
        {
            string root = WithLogRoot(r =>
            {
                // SendEvent, unlike SendEventIntern, checks the licence; neither call may write
                // under the log root.
                CommunicationFactory.SendEvent(new OperationEvent(3101), 1);
                new Dorsavan.Sens.Sens().DisplayLock("WORKGROUP\\jan");
            });
            // The root folder was never created, so nothing was logged or written to the lost
            // file.
            Assert.False(Directory.Exists(root));

            // The plain server keeps its licence check, so its fan-out must not reach the
            // receiver.
            ServiceHost host = HostSubscriptionServer(new SubscriptionServer());
            var receiver = new Receiver();
            try
            {
                CommunicationFactory.GetForwarder().AddSubscription(receiver);
                using (var proxy = CommunicationFactory.GetProxy())
                {
                    proxy.Base.ReceiveEvent(new OperationEvent(3101));
                }
                Assert.False(receiver.Received.WaitOne(2000));
            }
            finally
            {
                CommunicationFactory.GetForwarder().RemoveSubscription(receiver);
                Close(host, SUBSCRIPTION_SERVER);
            }
        }

        [Fact]
        public void SensEventsReachSensMonitorWhichStoresWaEventsInTheLogServer()
        {
            var logServer = new LogServerDouble();
            ServiceHost logHost = Host(logServer, typeof(ILogServerService), "LogServerService", WcfObject.LOG_SERVER_PORT, AppLogClient.MESSAGE_SIZE);
            new ServiceState.ServiceState().NotifyOfStart(ServiceName.DORSAVAN_LOG_SERVER);
            ServiceHost host = HostSubscriptionServer(new PastLicenceCheckServer());
            new ServiceState.ServiceState().NotifyOfStart(RUNNING);
            var plugin = new SensMonitorPlugin();
            var pastCheck = new Receiver();
            // The receiver hands each event to the plugin's intern handler.
            pastCheck.Then = plugin.ReceiveEventIntern;
            try
            {
                plugin.InitIntern();
                CommunicationFactory.GetForwarder().AddSubscription(pastCheck);
                string user = Environment.UserName;

                // The events as Sens sends them for logon, lock, unlock and logoff of session 2.
                foreach (LogonEvents id in new[] { LogonEvents.UserLogon, LogonEvents.DisplayLock, LogonEvents.DisplayUnlock, LogonEvents.UserLogoff })
                {
                    // Session id 2 and an empty domain, as Sens sends them.
                    CommunicationFactory.SendEventIntern(new OperationEvent((int)id, null,
                        new Property("Cp.UserName", user), new Property("Cp.UserDomain", ""), new Property("Cp.UserId", "2")), 5);
                    // Waiting per event keeps the send order in logServer.Events.
                    Assert.True(logServer.Received.WaitOne(WAIT));
                }
                // Sent as logon, lock, unlock, logoff; stored as 1000, 1002, 1003, 1001.
                Assert.Equal(new[] { 1000, 1002, 1003, 1001 }, logServer.Events.Select(e => e.Id));
                Assert.All(logServer.Events, e => Assert.Equal(AppEventType.Wa, e.Type));
                Assert.All(logServer.Events, e => Assert.Equal(user, e.GetUserName()));
                Assert.All(logServer.Events, e => Assert.Equal("2", e.GetPropertyValue("Cp.UserId")));
                // The SID is looked up with the same empty domain the events carry.
                Assert.All(logServer.Events, e => Assert.Equal(UserInfo.GetUserSid("", user), e.GetUserSid()));
                // Polled because the flush may arrive after the last event's signal.
                Assert.True(SpinWait.SpinUntil(() => logServer.Flushes.Count == 1, WAIT));
                Assert.Equal("AppLogEvent;0", logServer.Flushes.Single());

                // The 5-minute running timer's tick.
                var timer = (System.Timers.Timer)typeof(SensMonitorPlugin).GetField("runningLogTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(plugin);
                // 5 * 60 * 1000 = 300000 ms.
                Assert.Equal(5 * 60 * 1000, timer.Interval);
                // Invoking the handler directly avoids waiting five minutes; the event arguments
                // are null.
                typeof(SensMonitorPlugin).GetMethod("_runningLogTimer_Elapsed", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(plugin, new object[] { timer, null });
                // No wait here, so the running event must reach the log server before the handler
                // returns.
                AppEvent running = logServer.Events.Last();
                Assert.Equal((int)TimestampId.CP_SENSOR_RUN, running.Id);
                Assert.Equal("True", running.GetPropertyValue("Cp.Continuous"));
            }
            finally
            {
                CommunicationFactory.GetForwarder().RemoveSubscription(pastCheck);
                plugin.Uninit();
                Close(host, RUNNING, SUBSCRIPTION_SERVER);
                Close(logHost, ServiceName.DORSAVAN_LOG_SERVER);
            }
        }

        [Fact]
        public void StoppingTheSubscriptionServerPluginCancelsItsSubscribers()
        {
            Type pluginType = Type.GetType("Dorsavan.SystemCommunicationService.SystemCommunicationServicePlugin, Dorsavan.SystemCommunicationService", true);
            // true allows a non-public constructor.
            var plugin = (ServicePluginManager.PluginCore)Activator.CreateInstance(pluginType, true);
            var receiver = new Receiver();
            // Init and Start return 0 on success.
            Assert.Equal(0, plugin.Init());
            Assert.Equal(0, plugin.Start());
            try
            {
                CommunicationFactory.GetForwarder().AddSubscription(receiver);
            }
            finally
            {
                // Stop runs even if the add fails, so the port and the state are released.
                plugin.Stop();
            }
            // Stopping must call CancelSubscription on every subscriber.
            Assert.True(receiver.Cancelled.WaitOne(WAIT));
            Assert.False(new ServiceState.ServiceState().IsRunning(SUBSCRIPTION_SERVER));
        }

        [Fact]
        public void TheSubscriptionServerPluginWhoseEndpointCannotOpenStillAnnouncesItsStop()
        {
            Type pluginType = Type.GetType("Dorsavan.SystemCommunicationService.SystemCommunicationServicePlugin, Dorsavan.SystemCommunicationService", true);
            var plugin = (ServicePluginManager.PluginCore)Activator.CreateInstance(pluginType, true);
            // Holding the port makes the plugin's endpoint fail to open.
            var taken = new TcpListener(IPAddress.Loopback, WcfObject.SUBSCRIPTION_SERVER_PORT);
            taken.Start();
            string root = WithLogRoot(r =>
            {
                try
                {
                    plugin.Init();
                    plugin.Start();
                    plugin.Stop();
                }
                finally
                {
                    // The port is freed even if the plugin throws.
                    taken.Stop();
                }
            });
            Assert.False(new ServiceState.ServiceState().IsRunning(SUBSCRIPTION_SERVER));
            // The folder exists only if something was logged.
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }
    }
}

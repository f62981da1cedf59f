/*
 * Keeps one process-wide receiver that hosts a WCF endpoint, registers it with the subscription
 * server and passes each incoming event to every in-process subscriber. The first AddSubscription
 * fetches a subscription id if none is held, opens the host and sends the host's address to the
 * server. Removing the last subscriber deregisters and closes the host. Incoming calls arrive
 * through the hosted service type, which hands them to the singleton. Each event is queued to the
 * thread pool, then run on one pool thread per subscriber, and the dispatching thread waits until
 * all have finished.
 */
using Dorsavan.AppEvents;
using Dorsavan.Constants;
using Dorsavan.Constants.Wcf;
using Dorsavan.Licence;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Config = Dorsavan.Configuration;

namespace Dorsavan.SystemCommunication
{
    /// <summary>
    /// Process-wide receiver: one hosted endpoint per subscription id, fanning each incoming event
    /// out to every in-process subscriber. The server is told the endpoint's address when
    /// subscribing.
    /// </summary>
    public class EventForwarder : IEventReceiver
    {
        #region Private Fields

        /// <summary>
        /// Close timeout in seconds; the host is disposed afterwards even if Close throws or times
        /// out.
        /// </summary>
        private const int WCF_CLOSE_TIMEOUT = 1;
        /// <summary>
        /// Interval in milliseconds at which RunParallel logs while still waiting for slow
        /// subscribers; it never ends the wait.
        /// </summary>
        private const int NOTDONE_MESSAGE_TIMEOUT = 30000;

        /// <summary>
        /// Non-null exactly while a host exists, and AddSubscription uses null to decide whether to
        /// subscribe. It is set and cleared under _lockHost.
        /// </summary>
        private WcfObject<ServiceHost> _hostDisposable;

        #endregion Private Fields

        #region Private Fields

        /// <summary>
        /// Created when the type initializes; every caller, including the hosted service type,
        /// shares this one instance.
        /// </summary>
        private static EventForwarder _instance = new EventForwarder();

        /// <summary>
        /// Guards creation and disposal of the host field. DestroyHost's first null check runs
        /// outside this lock, and DisposeHost checks again inside it.
        /// </summary>
        private static object _lockHost = new object();

        /// <summary>
        /// Obtained once from the server and kept across unsubscribe and resubscribe, so the
        /// endpoint's path stays stable (under Mono its port is new at each subscribe).
        /// </summary>
        private string _subscriptionId;

        /// <summary>
        /// Set semantics: adding the same receiver twice keeps one entry, and a single
        /// RemoveSubscription removes it.
        /// </summary>
        private HashSet<IEventReceiver> _subscribers = new HashSet<IEventReceiver>();
        /// <summary>
        /// Guards the subscriber set and the subscribe and unsubscribe transitions, so a first add
        /// and a last remove cannot interleave.
        /// </summary>
        private object _lock = new object();

        #endregion Private Fields

        #region Public Properties

        public static EventForwarder Instance
        {
            get
            {
                return _instance;
            }
        }

        #endregion Public Properties

        #region Public Methods

        #region Subscription

        /// <summary>
        /// Subscribing happens before the add, so if Subscribe throws, the exception leaves this
        /// method and the receiver is not added. While a host exists, later adds only join the set.
        /// </summary>
        public void AddSubscription(IEventReceiver subscriber)
        {
            if (subscriber == null)
            {
                throw new ArgumentNullException("subscriber");
            }
            WriteLog("AddSubscription() start", subscriber.GetType(), "subscriber", _subscriptionId);

            lock (_lock)
            {
                if (_hostDisposable == null)
                {
                    this.Subscribe();
                }
                WriteLog("AddSubscription() add", subscriber.GetType(), "subscriber", _subscriptionId);

                this._subscribers.Add(subscriber);
            }
            WriteLog("AddSubscription() end", subscriber.GetType(), "subscriber", _subscriptionId);
        }

        public void RemoveSubscription(IEventReceiver subscriber)
        {
            if (subscriber == null)
            {
                throw new ArgumentNullException("subscriber");
            }
            WriteLog("RemoveSubscription() start", subscriber.GetType(), "subscriber", _subscriptionId);

            lock (_lock)
            {
                // The count check passes whenever the set is empty after removal, even if the
                // receiver was never in it. In that case Unsubscribe returns early when there is
                // no id, and DestroyHost does nothing when there is no host.
                this._subscribers.Remove(subscriber);
                WriteLog("RemoveSubscription() removed", subscriber.GetType(), "subscriber", _subscriptionId);

                if (this._subscribers.Count <= 0)
                {
                    this.Unsubscribe();
                }
            }
            WriteLog("RemoveSubscription() end", subscriber.GetType(), "subscriber", _subscriptionId);
        }

        /// <summary>
        /// Runs under _lock from AddSubscription. The proxy stays open while the host is created
        /// and the request is sent.
        /// </summary>
        protected void Subscribe()
        {
            WriteLog("Subscribe() start; subscriber", _subscriptionId);

            using (var proxy = CommunicationFactory.GetProxy())
            {
                // The id is requested only once for this instance, passing the process name. If
                // this call fails, it throws before any host exists.
                if (this._subscriptionId == null)
                {
                    WriteLog("Subscribe() get id");
                    this._subscriptionId = proxy.Base.GenerateSubscriptionId(Process.GetCurrentProcess().ProcessName);
                }

                try
                {
                    this.CreateHost();
                    WriteLog("Subscribe() subscribe; subscriber", _subscriptionId);

                    // The first endpoint is the one CreateHost added, so the URI sent to the
                    // server is that endpoint's address.
                    proxy.Base.SubscriptionRequest(this._subscriptionId, this._hostDisposable.Base.Description.Endpoints[0].Address.Uri.ToString());
                }
                catch
                {
                    // Without the host, the next AddSubscription subscribes again.
                    this.DisposeHost();
                    throw;
                }
            }
            WriteLog("Subscribe() end; subscriber", _subscriptionId);
        }

        /// <summary>
        /// A failed deregistration is only logged, and the host is closed regardless; an exception
        /// from closing the host is not caught here.
        /// </summary>
        protected void Unsubscribe()
        {
            WriteLog("Unsubscribe() start; subscriber", _subscriptionId);

            if (this._subscriptionId == null)
            {
                WriteLog("Unsubscribe() subcription id is not set");
                return;
            }

            try
            {
                using (var proxy = CommunicationFactory.GetProxy())
                {
                    proxy.Base.RemoveSubscription(this._subscriptionId);
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }
            this.DestroyHost();
            WriteLog("Unsubscribe() end; subscriber", _subscriptionId);
        }

        #endregion Subscription

        #region Host

        /// <summary>
        /// Does nothing if a host already exists. The path contains the id twice, so with id x the
        /// path is A-x/WcfServer-x, on a port from GetFreePort. The host is given the service type,
        /// so WCF creates its own EventForwarder_WcfService objects, and these forward calls to the
        /// singleton.
        /// </summary>
        protected void CreateHost()
        {
            WriteLog("CreateHost() start; subscriber", _subscriptionId);

            lock (_lockHost)
            {
                if (_hostDisposable == null)
                {
                    WriteLog("CreateHost() create host; subscriber", _subscriptionId);

                    Uri address = WcfObject.GetLocalAddress("A-" + this._subscriptionId + "/WcfServer-" + this._subscriptionId, GetFreePort());
                    _hostDisposable = WcfObject.GetHost(new ServiceHost(typeof(EventForwarder_WcfService)));
                    _hostDisposable.Base.AddServiceEndpoint(typeof(IEventReceiver), WcfObject.GetLocalBinding(), address);
                    // If Open throws, the field is already set, and Subscribe's catch disposes it.
                    _hostDisposable.Base.Open();
                }
            }
            WriteLog("CreateHost() end; subscriber", _subscriptionId);
        }

        /// <summary>
        /// A loopback port free at this moment; only the net.tcp endpoint under Mono uses it.
        /// </summary>
        private static int GetFreePort()
        {
            // Port 0 lets the OS choose an unused port. The port is read back, then the listener
            // is stopped so the host can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Called from Unsubscribe and CancelSubscriptionIntern, both of which hold _lock.
        /// </summary>
        private void DestroyHost()
        {
            WriteLog("DestroyHost() start; subscriber", _subscriptionId);

            if (_hostDisposable == null)
            {
                return;
            }

            WriteLog("DestroyHost() close; subscriber", _subscriptionId);
            try
            {
                // The finally clears the field even when Close throws or times out, and that
                // exception still propagates to the caller.
                this._hostDisposable.Base.Close(new TimeSpan(0, 0, WCF_CLOSE_TIMEOUT));
            }
            finally
            {
                this.DisposeHost();
            }
            WriteLog("DestroyHost() end; subscriber", _subscriptionId);
        }

        /// <summary>
        /// Also used on its own in Subscribe's failure path, where no Close is attempted.
        /// </summary>
        protected void DisposeHost()
        {
            WriteLog("DisposeHost() start; subscriber", _subscriptionId);
            lock (_lockHost)
            {
                if (_hostDisposable != null)
                {
                    WriteLog("DisposeHost() dispose; subscriber", _subscriptionId);

                    this._hostDisposable.Dispose();
                    this._hostDisposable = null;
                }
            }
            WriteLog("DisposeHost() end; subscriber", _subscriptionId);
        }

        #endregion Host

        #region Logging

        /// <summary>
        /// Tags entries with the runtime type name, so a subclass logs under its own name.
        /// </summary>
        public void WriteLog(params object[] objParams)
        {
            LogUtils.WriteLog(GetType().Name, objParams);
        }

        #endregion Logging

        #region Receivers

        /// <summary>
        /// The hosted service calls this for each event from the server. The null check throws to
        /// the caller before anything is queued. The work is queued to the pool, so the call
        /// returns without waiting for subscribers.
        /// </summary>
        public void ReceiveEvent(OperationEvent operationEvent)
        {
            if (operationEvent == null)
            {
                throw new ArgumentNullException("operationEvent");
            }

            WriteLog("ReceiveEvent() start; subscriber", _subscriptionId, "event", operationEvent.Id);

            ThreadPool.QueueUserWorkItem((dummy) =>
                {
                    this.ReceiveEventIntern(operationEvent);
                });
            WriteLog("ReceiveEvent() end; subscriber", _subscriptionId, "event", operationEvent.Id);
        }

        /// <summary>
        /// Runs on a pool thread, so anything escaping RunParallel is logged and reported here
        /// rather than left unhandled on that thread.
        /// </summary>
        private void ReceiveEventIntern(OperationEvent operationEvent)
        {
            try
            {

                WriteLog("ReceiveEventIntern() start; subscriber", _subscriptionId, "event", operationEvent.Id);

                RunParallel<OperationEvent>((receiver, opEvent) =>
                {
                    receiver.ReceiveEvent(opEvent);
                }, operationEvent);

                WriteLog("ReceiveEventIntern() end; subscriber", _subscriptionId, "event", operationEvent.Id);

            }
            catch (Exception ex)
            {
                WriteLog(ex);
                AppLog.AppLogClient.QuickSendException(ex);
            }
        }

        /// <summary>
        /// Queued like ReceiveEvent, so the server's call returns at once.
        /// </summary>
        public void CancelSubscription()
        {
            WriteLog("CancelSubscription() start; subscriber", _subscriptionId);

            ThreadPool.QueueUserWorkItem((dummy) =>
                {
                    CancelSubscriptionIntern();
                });

            WriteLog("CancelSubscription() end; subscriber", _subscriptionId);
        }

        private void CancelSubscriptionIntern()
        {
            try
            {
                WriteLog("CancelSubscriptionIntern() start; subscriber", _subscriptionId);
                // Holding _lock for the whole cancel keeps adds and removes out until the set is
                // cleared and the host is closed. RunParallel takes the same lock again on this
                // thread, which Monitor allows.
                lock (_lock)
                {
                    RunParallel<object>((receiver, dummy) =>
                    {
                        receiver.CancelSubscription();
                    }, null);

                    WriteLog("CancelSubscriptionIntern() clear list; subscriber", _subscriptionId);

                    // The subscription id is kept, so a later AddSubscription subscribes again
                    // with the same id.
                    this._subscribers.Clear();

                    this.DestroyHost();
                }
                WriteLog("CancelSubscriptionIntern() end; subscriber", _subscriptionId);
            }
            catch (Exception ex)
            {
                WriteLog(ex);
                AppLog.AppLogClient.QuickSendException(ex);
            }
        }

        /// <summary>
        /// Copies the set under _lock, then releases the lock before dispatching, so set changes
        /// during a round do not affect that round. With zero subscribers it returns before any
        /// wait handle is made.
        /// </summary>
        protected void RunParallel<T>(Action<IEventReceiver, T> func, T obj)
        {
            WriteLog("RunParralel() start");

            HashSet<IEventReceiver> subscribers;
            RunParallelCounter counter;

            lock (_lock)
            {
                subscribers = new HashSet<IEventReceiver>(this._subscribers);
            }

            if (subscribers.Count <= 0)
            {
                return;
            }
            WriteLog("RunParralel() subscribers count", subscribers.Count);

            // The counter starts at the number of receivers. With three receivers, each finished
            // delegate lowers it from 3 to 2 to 1 to 0, and the one that reaches 0 signals
            // IsAllDone.
            counter = new RunParallelCounter
            {
                Count = subscribers.Count
            };

            // The using disposes the event only after the wait loop has seen it set, so the last
            // delegate's Set comes before disposal.
            using (counter.IsAllDone = new ManualResetEvent(false))
            {
                foreach (IEventReceiver subscriber in subscribers)
                {
                    try
                    {
                        RunParallelParam<T> param = new RunParallelParam<T>
                        {
                            Counter = counter,
                            Func = func,
                            Receiver = subscriber,
                            Object = obj
                        };

                        ThreadPool.QueueUserWorkItem(new WaitCallback(RunParallelDelegate<T>), param);
                    }
                    catch (Exception ex)
                    {
                        WriteLog(ex);
                        AppLog.AppLogClient.QuickSendException(ex, new Property("Receiver", subscriber.GetType().ToString()));
                    }
                }

                // There is no overall limit: the wait runs in 30-second slices, logging after each
                // one, until every delegate has counted down.
                while (!counter.IsAllDone.WaitOne(NOTDONE_MESSAGE_TIMEOUT))
                {
                    WriteLog("RunParallel() tasks takes too long");
                }
            }
            WriteLog("RunParralel() end");
        }

        /// <summary>
        /// Shared by all delegates of one RunParallel call. Count is a field, so Interlocked can
        /// take it by reference.
        /// </summary>
        protected class RunParallelCounter
        {
            public int Count;
            public ManualResetEvent IsAllDone;
        }

        /// <summary>
        /// One instance per receiver, carrying the shared counter, the action and its argument to
        /// the pool thread.
        /// </summary>
        protected class RunParallelParam<T>
        {
            public RunParallelCounter Counter;
            public Action<IEventReceiver, T> Func;
            public IEventReceiver Receiver;
            public T Object;
        }

        /// <summary>
        /// Receiver exceptions are caught in the inner try and reported with the receiver type and
        /// subscription id. Counting then continues, so one failing receiver does not keep the wait
        /// from ending.
        /// </summary>
        protected void RunParallelDelegate<T>(object state)
        {
            try
            {
                RunParallelParam<T> param = null;

                try
                {
                    param = (RunParallelParam<T>)state;
                    WriteLog("RunParralelDelegate() start; subscriber", param.Receiver.GetType(), "subscription id", _subscriptionId);

                    param.Func(param.Receiver, param.Object);
                    WriteLog("RunParralelDelegate() delegate finished; subscriber", param.Receiver.GetType(), "subscription id", _subscriptionId);
                }
                catch (Exception ex)
                {
                    WriteLog(ex);
                    if (param == null)
                    {
                        AppLog.AppLogClient.QuickSendException(ex);
                    }
                    else
                    {
                        AppLog.AppLogClient.QuickSendException(ex, new Property("subscriber", param.Receiver.GetType().ToString()), new Property("SubscriptionId", _subscriptionId));
                    }
                }

                if (param == null)
                {
                    return;
                }

                // Interlocked makes the decrement atomic across the concurrent pool threads, so
                // exactly one delegate sees 0 and sets the event.
                if (Interlocked.Decrement(ref param.Counter.Count) == 0)
                {
                    WriteLog("RunParralelDelegate() last one; subscriber", param.Receiver.GetType(), "subscription id", _subscriptionId);

                    param.Counter.IsAllDone.Set();
                }
                WriteLog("RunParralelDelegate() end; subscriber", param.Receiver.GetType(), "subscription id", _subscriptionId);

            }
            catch (Exception ex)
            {
                // The outer catch covers the logging and counting steps, so no exception escapes
                // onto the pool thread.
                WriteLog(ex);
                AppLog.AppLogClient.QuickSendException(ex);
            }
        }
        #endregion Receivers
        #endregion Public Methods
    }
}

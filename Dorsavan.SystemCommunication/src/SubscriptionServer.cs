using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using Dorsavan.AppEvents;
using Dorsavan.AppLog;
using Dorsavan.Constants;

namespace Dorsavan.SystemCommunication
{
    /// <summary>
    /// Parent class for SubscriptionServers.
    /// It handles
    /// - the subscription management and
    /// - the sending of OperationEvents.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class SubscriptionServer : ISubscriptionServer
    {
        #region logging
        public static void WriteLog(params Object[] objParams)
        {
            LogUtils.WriteLog("SubscriptionServer", objParams);
        }
        #endregion

        
        /// <summary>
        /// Milliseconds given to WaitOne in RunParallel. They only set how often a "too long" line
        /// is logged (every 30 s); the wait itself has no upper limit.
        /// </summary>
        private const int NOTDONE_MESSAGE_TIMEOUT = 30000;
        private int _counter = 0;

        public SubscriptionServer()
        {
        }

        /// <summary>
        /// The service runs as a single instance for all callers, so every WCF call and pool thread
        /// shares this dictionary and must go through the lock.
        /// </summary>
        private readonly Dictionary<String, EventReceiver_WcfProxy> _subscriberList = new Dictionary<String, EventReceiver_WcfProxy>();
        // _subscriberList is protected by locking access since many threads use it
        private Object _subscriberListLock = new Object();
        protected virtual EventReceiver_WcfProxy Init(String subscriptionId, object param)
        {
            // param must be a String (the endpoint address), or the cast throws
            // InvalidCastException. Subclasses may override this to build the proxy differently.
            return new EventReceiver_WcfProxy(subscriptionId, (String)param);
        }

        protected class RunParallelCounter
        {
            public int Count;
            public ManualResetEvent IsAllDone;
        }
        protected class RunParallelParam<T>
        {
            public RunParallelCounter Counter;
            public String SubscriptionId;
            public Action<EventReceiver_WcfProxy, T> Func;
            public EventReceiver_WcfProxy Proxy;
            public T Object;
        }
        /// <summary>
        /// Helper method to avoid linked queues.
        /// The idea ist to make one thread per subscriber and
        /// to wait until all threads are done.
        /// 
        /// A thread-unsafe copy of _subscriberList is used to avoid inconsitens.
        /// </summary>
        /// <typeparam name="T">class of second parameter of func</typeparam>
        /// <param name="func">first parameter ist the subscriber, second parameter is the operationEvent</param>
        /// <param name="obj"></param>
        protected void RunParallel<T>(Action<EventReceiver_WcfProxy, T> func, T obj)
        {
            WriteLog("RunParralel() start");
            Dictionary<String, EventReceiver_WcfProxy> subscriberListCopy;
            lock (_subscriberListLock)
            {
                // The snapshot is taken under the lock, so subscribers added or removed during
                // this round do not affect it. This also lets CancelSubscriptionDelegate remove
                // entries while the round is running.
                subscriberListCopy = new Dictionary<String, EventReceiver_WcfProxy>(_subscriberList);
            }
            WriteLog("RunParralel() subscribers count", subscriberListCopy.Count);
            // This must return before the event is created: with Count 0 no delegate would ever
            // call Set, and the wait below would never end.
            if (subscriberListCopy.Count <= 0)
                return;

            // this will count until all are done
            var counter = new RunParallelCounter { Count = subscriberListCopy.Count, IsAllDone = new ManualResetEvent(false) };
            // The event is disposed only after the wait returns, which is after the last delegate
            // has called Set.
            using (var isDone = counter.IsAllDone)
            {
                foreach (var subscription in subscriberListCopy)
                {

                    try
                    {
                        // param must be copied since the thread works asynchronously
                        var dParam = new RunParallelParam<T> { Counter = counter, SubscriptionId = subscription.Key, Func = func, Proxy = subscription.Value, Object = obj };

                        ThreadPool.QueueUserWorkItem(new WaitCallback(RunParallelDelegate<T>), dParam);
                    }
                    catch (Exception ex)
                    {
                        WriteLog(ex);
                        AppLogClient.QuickSendException(ex);
                    }
                }
                

                // wait until all proxies are done
                while (!counter.IsAllDone.WaitOne(NOTDONE_MESSAGE_TIMEOUT))
                {
                    WriteLog("RunParallel() tasks takes too long");
                }

                WriteLog("RunParralel() end");
            }
        }

        private void RunParallelDelegate<T>(Object state)
        {
            try
            {
                RunParallelParam<T> dParam = null;

                try
                {
                    dParam = (RunParallelParam<T>)state;
                    WriteLog("RunParralel() start; subscriber", dParam.SubscriptionId);
                    dParam.Func(dParam.Proxy, dParam.Object);
                    WriteLog("RunParralel() delegate finished; subscriber", dParam.SubscriptionId);
                }
                catch (Exception ex)
                {
                    WriteLog(ex);
                    // may be that the config.addr is not reachable
                    AppLogClient.QuickSendException(ex,
                        new Property("SubscriptionId", dParam == null ? "(undefined: dParam == null)" : dParam.SubscriptionId));
                }

                if (dParam == null)
                    return;

                // This sits outside the inner try, so a subscriber whose call threw still counts
                // as done. Example: with 3 subscribers Count goes 3, 2, 1, 0, and only the thread
                // reaching 0 releases RunParallel.
                if (Interlocked.Decrement(ref dParam.Counter.Count) == 0)
                {
                    WriteLog("RunParralel() last one; subscriber", dParam.SubscriptionId);
                    dParam.Counter.IsAllDone.Set(); // done
                }

                WriteLog("RunParralel() end; subscriber", dParam.SubscriptionId);
            }
            catch (Exception ex)
            {
                WriteLog(ex);
                AppLogClient.QuickSendException(ex);
            }
        }

        #region WCF-client's responsibilities

        /// <summary>
        /// Called (by WCF-client) to subscribe as an observer
        /// </summary>
        /// <param name="subscriptionId">key for subscription list</param>
        /// <param name="param">the address of the subscriber's endpoint</param>
        public void SubscriptionRequest(String subscriptionId, object param)
        {
            if (subscriptionId == null)
                throw new ArgumentNullException("subscriptionId");

            WriteLog("SubscriptionRequest() start; subscriber", subscriptionId);

            lock (_subscriberListLock)
            {
                if (_subscriberList.ContainsKey(subscriptionId))
                {
                    WriteLog("SubscriptionRequest() subscriber", subscriptionId, "is already subscribed");
                    return;
                }

                // Init runs inside the lock, so two concurrent requests with the same ID never
                // create two proxies. A repeated ID is ignored and keeps the first proxy.
                var channel = Init(subscriptionId, param);
                _subscriberList.Add(subscriptionId, channel);
            }
            WriteLog("SubscriptionRequest() end; subscriber", subscriptionId);
        }

        /// <summary>
        /// The subscription ID has to be as variable as possible.
        /// Therefore, the sessionId was extended with a running
        /// counter and a new GUID. So please let the server create
        /// the sessionId for you.
        /// </summary>
        /// <param name="prefix">prefix of the sessionId</param>
        public String GenerateSubscriptionId(String prefix)
        {
            // 1. interlocked increment
            var localCounter = Interlocked.Increment(ref _counter);
            // 2. generates a new ID
            var subscriptionId = String.Format("sub_{0}_{1}{2}", prefix, localCounter, Guid.NewGuid());
            // Example: prefix "ab" and counter 5 give "sub_ab_5" followed directly by the GUID,
            // with no separator. The counter wraps past int.MaxValue, but the GUID still varies.
            WriteLog("GenerateSubscriptionId() subscribtion id", subscriptionId);
            return subscriptionId;
        }

        /// <summary>
        /// Removes the subscription.
        /// <para>
        /// If an send cancel event to the client is required, the second method is to prefer.
        /// </para>
        /// </summary>
        /// <param name="subscriptionId">key for subscription list</param>
        public void RemoveSubscription(String subscriptionId)
        {
            RemoveSubscription(subscriptionId, false);
        }

        /// <summary>
        /// Removes the subscription.
        /// </summary>
        /// <param name="subscriptionId">key for subscription list</param>
        /// <param name="sendCancel">should a cancel event be send to the client</param>
        public void RemoveSubscription(String subscriptionId, Boolean sendCancel)
        {
            if (subscriptionId == null)
                throw new ArgumentNullException("subscriptionId");

            WriteLog("RemoveSubscription() start; subscriber", subscriptionId);

            EventReceiver_WcfProxy channel;            
            lock (_subscriberListLock)
            {
                if (!_subscriberList.ContainsKey(subscriptionId))
                {
                    WriteLog("RemoveSubscription() subscriber", subscriptionId, "is not subscribed");
                    return;
                }

                // The entry is removed under the lock before any remote call. A second removal of
                // the same ID then finds nothing, and the slow calls below do not block other
                // threads.
                channel = _subscriberList[subscriptionId];
                _subscriberList.Remove(subscriptionId);
            }

            if (sendCancel)
            {
                // client will not receive an event and will not recognize the closed connection
                // ...so send it explicitly
                try
                {
                    channel.CancelSubscription();
                }
                catch(Exception ex)
                {
                    // A failed cancel is only logged; Dispose still runs and the subscription
                    // stays removed.
                    WriteLog(ex);
                    AppLogClient.QuickSendException(ex, new Property("SubscriptionId", subscriptionId));
                }
            }

            // close connection for one subscriber
            channel.Dispose();

            WriteLog("RemoveSubscription() end; subscriber", subscriptionId);
        }

        #endregion
                
        /// <summary>
        /// A ClientProxy (SubscriptionClient) requests some operation Event
        /// via webproxy and this method is called.
        /// </summary>
        public void ReceiveEvent(OperationEvent operationEvent)
        {
            if (operationEvent == null)
            {
                throw new ArgumentNullException("operationEvent");
            }

            try
            {
                // i receive the event; further processing is asynchronous
                WriteLog("ReceiveEvent() Start; event", operationEvent.Id);

                // The caller returns once the event is queued. Failures while sending to
                // subscribers are caught in ReceiveEventIntern, not here.
                ThreadPool.QueueUserWorkItem(dummy => ReceiveEventIntern(operationEvent));

                WriteLog("ReceiveEvent() End");
            }
            catch (Exception ex) // eat exception if someone requests wrong event
            {
                WriteLog(ex);
                AppLogClient.QuickSendException(ex, new Property("OperationEventId", operationEvent.Id));
            }
        }
        private void ReceiveEventIntern(OperationEvent operationEvent)
        {
            try
            {
                WriteLog("ReceiveEventIntern() Start; event", operationEvent.Id);

                // for each subscriber: the event is sent; one thread per subscriber is made and threads are waited

                if (!Licence.LicenceChecker.IsValid())
                    return;

                // Runs on the pool thread queued by ReceiveEvent and blocks it until every
                // subscriber call has finished.
                RunParallel<OperationEvent>((proxy, opEvent) => proxy.ReceiveEvent(opEvent), operationEvent);

                WriteLog("ReceiveEventIntern() End");
            }
            catch (Exception ex) // eat exception
            {
                WriteLog(ex);
                AppLogClient.QuickSendException(ex, new Property("OperationEventId", operationEvent.Id));
            }
        }
        public void CancelSubscription()
        {
            // just to be asynchronous
            WriteLog("CancelSubscription() Start");

            // The caller returns at once; every current subscriber is then sent a cancel and
            // removed.
            ThreadPool.QueueUserWorkItem(dummy => CancelSubscriptionIntern());

            WriteLog("CancelSubscription() End");
        }

        private void CancelSubscriptionIntern()
        {
            try
            {
                WriteLog("CancelSubscriptionIntern() Start");

                RunParallel<Object>(CancelSubscriptionDelegate, null);

                WriteLog("CancelSubscriptionIntern() End");
            }
            catch (Exception ex) // eat exception
            {
                WriteLog(ex);
                AppLogClient.QuickSendException(ex);
            }
        }

        private void CancelSubscriptionDelegate(EventReceiver_WcfProxy proxy, object o)
        {
            // This removes from _subscriberList while RunParallel is running, which works only
            // because RunParallel iterates a copy.
            RemoveSubscription(proxy.SubscriptionId, true);
        }
    }
}

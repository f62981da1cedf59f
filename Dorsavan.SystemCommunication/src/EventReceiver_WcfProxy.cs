using System;
using System.Threading;

using Dorsavan.Constants;
using Dorsavan.Constants.Wcf;

namespace Dorsavan.SystemCommunication
{
    /// <summary>
    /// Represents WCF Proxy for the <see cref="IEventReceiver"/> class.
    /// </summary>
    public class EventReceiver_WcfProxy : IEventReceiver, IDisposable
    {
        #region DEFAULT VALUES

        /// <summary>
        /// Represents the default value of how long to wait before calling the underlying service again.
        /// </summary>
        private const int DEFAULT_RETRY_TIMEOUT = 3000;

        #endregion DEFAULT VALUES

        #region PRIVATE FIELD

        /// <summary>
        /// Wcf Factory container that has an extra reference count.
        /// </summary>
        private WcfFactory<IEventReceiver> _factoryDisposable = null;

        /// <summary>
        /// Guards _factoryDisposable: deliveries run concurrently and removal disposes it.
        /// </summary>
        private readonly object _factoryLock = new object();

        /// <summary>
        /// A unique Id <see cref="http://en.wikipedia.org/wiki/Universally_unique_identifier"/> that represents the subsciber.
        /// </summary>
        private string _subscriptionId;

        /// <summary>
        /// The address of the subscriber's endpoint, as the subscriber told it.
        /// </summary>
        private string _address;

        #endregion PRIVATE FIELD

        #region PUBLIC PROPERTY

        /// <summary>
        /// Readonly. Gets the Id of this subscriber.
        /// </summary>
        public string SubscriptionId
        {
            get { return _subscriptionId; }
        }

        #endregion PUBLIC PROPERTY

        #region .ctor

        /// <summary>
        /// Constructor that initializes it with the subscriptionId.
        /// </summary>
        /// <param name="subscriptionId">A unique Id <see cref="http://en.wikipedia.org/wiki/Universally_unique_identifier"/> that represents the subsciber.</param>
        /// <param name="address">The address of the subscriber's endpoint.</param>
        public EventReceiver_WcfProxy(string subscriptionId, string address)
        {
            if (subscriptionId == null) throw new ArgumentNullException("subscriptionId");

            _subscriptionId = subscriptionId;
            _address = address;
        }

        #endregion .ctor

        #region PUBLIC METHOD

        /// <summary>
        /// Allows the EventReceiver service implementer to notify this subscriber about an ocurring event.
        /// </summary>
        /// <param name="operationEvent">An <see cref="OperationEvent"/> object containing data on the event. It could also contain the operation data.</param>
        public void ReceiveEvent(OperationEvent operationEvent)
        {
            if (operationEvent == null) throw new ArgumentNullException("operationEvent");

            try
            {
                WriteLog("ReceiveEvent() start; event id", operationEvent.Id, "subscriber", _subscriptionId);

                // Each delivery takes its own channel from the shared factory and releases it when
                // the using block ends.
                using (var proxy = GetProxy())
                {
                    proxy.Base.ReceiveEvent(operationEvent);
                }

                WriteLog("ReceiveEvent() end; event id", operationEvent.Id, "subscriber", _subscriptionId);
            }
            catch (Exception e)
            {
                // The first failure is only logged. The calling thread then blocks for
                // DEFAULT_RETRY_TIMEOUT (3000 ms) before the single retry.
                WriteLog(e);

                // Wait a bit before trying to call it again.
                Thread.Sleep(DEFAULT_RETRY_TIMEOUT);

                // The first proxy was released by its using block, so the retry takes a new one.
                // This second call has no handler, so a second failure goes to the caller.
                using (var proxy = GetProxy())
                {
                    proxy.Base.ReceiveEvent(operationEvent);
                }
            }
        }

        /// <summary>
        /// Allows the EventReceiver service implementer to notify this subscriber of its cancellation.
        /// </summary>
        public void CancelSubscription()
        {
            WriteLog("CancelSubscription() start; subscriber", _subscriptionId);

            // Unlike ReceiveEvent there is no retry. A failure goes straight to the caller, and
            // the end log line is not written.
            using (var proxy = GetProxy())
            {
                proxy.Base.CancelSubscription();
            }

            WriteLog("CancelSubscription() end; subscriber", _subscriptionId);
        }

        /// <summary>
        /// Creates an instance for WcfProxy that is using underlying factory via the local channel.
        /// </summary>
        /// <returns>Returns a WCF client.</returns>
        private WcfObject<IEventReceiver> GetProxy()
        {
            WriteLog("GetProxy() start; subscriber", _subscriptionId);

            WcfObject<IEventReceiver> proxy;
            lock (_factoryLock)
            {
                #region Initialize on first call
                if (_factoryDisposable == null)
                {
                    WriteLog("GetProxy() create factory; subscriber", _subscriptionId);

                    _factoryDisposable = WcfObject.GetFactory<IEventReceiver>(
                        new System.ServiceModel.ChannelFactory<IEventReceiver>(
                            WcfObject.GetLocalBinding(),
                            new System.ServiceModel.EndpointAddress(_address)
                        )
                    );

                    // These handlers only log. They are attached once, together with the factory's
                    // creation.
                    _factoryDisposable.Base.Closing += new EventHandler(_channelFactory_Closing);
                    _factoryDisposable.Base.Closed += new EventHandler(_channelFactory_Closed);

                    WriteLog("GetProxy() factory created; subscriber", _subscriptionId);
                }
                #endregion

                proxy = _factoryDisposable.CreateChannel();
            }

            WriteLog("GetProxy() end; subscriber", _subscriptionId);

            return proxy;
        }

        #endregion PUBLIC METHOD

        #region LOGGING

        /// <summary>
        /// Writes a log. Each param should have a key and value counterpart.
        /// </summary>
        /// <param name="objParams">Variable list of objects. Key-Value pair. (can be mix up with just one object)</param>
        public void WriteLog(params Object[] objParams)
        {
            // Entries are tagged with the runtime type name, so a subclass logs under its own
            // name.
            LogUtils.WriteLog(GetType().Name, objParams);
        }

        #endregion LOGGING

        #region EVENT HANDLERS

        /// <summary>
        /// Event that is fired by the channel factory when it is closed.
        /// </summary>
        void _channelFactory_Closed(object sender, EventArgs e)
        {
            WriteLog("ChannelFactory.Closed()");
        }

        /// <summary>
        /// Event that is fired by the channel factory when it is about to close.
        /// </summary>
        void _channelFactory_Closing(object sender, EventArgs e)
        {
            WriteLog("ChannelFactory.Closing()");
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~EventReceiver_WcfProxy()
        {
            Dispose(false);
        }

        /// <summary>
        /// Only the disposing path releases the factory. A call from the finalizer does nothing
        /// here.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            #region Cleanup for WcfFactory
            // Dispose the factory.
            if (disposing)
            {
                lock (_factoryLock)
                {
                    if (_factoryDisposable != null)
                    {
                        _factoryDisposable.Dispose();
                        // Clearing the field means a later GetProxy call on this instance would
                        // build a new factory.
                        _factoryDisposable = null;
                    }
                }
            }
            #endregion
        }

        #endregion IDisposable Members
    }
}

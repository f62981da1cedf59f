/*
 * Adds subscription management to the event-receiver contract: a client can get an ID from the
 * server, subscribe with its endpoint address, and remove the subscription later.
 */
using System;
using System.ServiceModel;

namespace Dorsavan.SystemCommunication
{
    [ServiceContract]
    public interface ISubscriptionServer : IEventReceiver
    {
        #region responsibility of WCF-client

        /// <summary>
        /// If the ID is already subscribed, the request is ignored.
        /// </summary>
        [OperationContract]
        void SubscriptionRequest(String subscriptionId, object param /*the address of the subscriber's endpoint*/);

        #endregion

        #region responsibility of WCF-Server (this)
        
        /// <summary>
        /// The ID is "sub_" plus the prefix, a running counter and a new GUID; for example, prefix
        /// "a" on the first call gives "sub_a_1" followed by the GUID.
        /// </summary>
        [OperationContract]
        String GenerateSubscriptionId(String prefix);

        [OperationContract]
        void RemoveSubscription(String subscriptionId);
        
        #endregion
    }
}

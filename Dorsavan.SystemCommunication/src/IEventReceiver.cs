using System.ServiceModel;
using Dorsavan.AppEvents;

namespace Dorsavan.SystemCommunication
{
    /// <summary>
    /// Contract for receiving operation events
    /// </summary>
    [ServiceContract]
    public interface IEventReceiver
    {
        #region Event methods

        /// <summary>
        /// receives an operation event
        /// </summary>
        /// <param name="operationEvent">operation event object</param>
        [OperationContract]
        void ReceiveEvent(OperationEvent operationEvent);

        /// <summary>
        /// cancels the subscription
        /// </summary>
        [OperationContract]
        void CancelSubscription();

        #endregion
    }
}

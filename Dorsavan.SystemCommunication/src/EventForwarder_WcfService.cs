/*
 * Serves as the WCF service type behind the forwarder's host, passing each incoming call to the
 * process-wide EventForwarder. Exceptions from forwarding are logged and reported, not returned to
 * the calling server. A null event, however, throws ArgumentNullException before the try.
 */
using Dorsavan.AppLog;
using Dorsavan.Constants;
using System;

namespace Dorsavan.SystemCommunication
{
    public class EventForwarder_WcfService : IEventReceiver
    {
        #region Public Methods

        public void ReceiveEvent(OperationEvent operationEvent)
        {
            if (operationEvent == null)
            {
                throw new ArgumentNullException("operationEvent");
            }

            try
            {
                EventForwarder.Instance.ReceiveEvent(operationEvent);
            }
            catch (Exception ex)
            {
                WriteLog(ex);
                AppLogClient.QuickSendException(ex);
            }
        }

        public void CancelSubscription()
        {
            try
            {
                EventForwarder.Instance.CancelSubscription();
            }
            catch (Exception ex)
            {
                WriteLog(ex);
                AppLogClient.QuickSendException(ex);
            }
        }

        #endregion Public Methods

        #region Public Methods

        /// <summary>
        /// Logs under the runtime type name of this service object.
        /// </summary>
        public void WriteLog(params object[] objParams)
        {
            LogUtils.WriteLog(GetType().Name, objParams);
        }

        #endregion Public Methods
    }
}

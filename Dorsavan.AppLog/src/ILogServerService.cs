using System.ServiceModel;
using Dorsavan.AppEvents;
using Dorsavan.Constants;

namespace Dorsavan.AppLog
{
    /// <summary>
    /// The client's copy of the log server's contract (Dorsavan.LogServer.ILogServerService, in
    /// the LogServer program); name and namespace must stay the same as there.
    /// </summary>
    [ServiceContract(Name = "ILogServerService")]
    public interface ILogServerService
    {
        [OperationContract]
        void ReceiveEvent(AppEvent appEvent);

        [OperationContract]
        void FlushData(AppEventType eventType, int eventId);
    }
}

/*
 * WCF contract with two calls: receive one application event, and flush data for an event type and
 * id.
 */
using System.ServiceModel;
using Dorsavan.AppEvents;
using Dorsavan.Constants;

namespace Dorsavan.LogServer
{
	[ServiceContract]
	public interface ILogServerService
	{
		[OperationContract]
		void ReceiveEvent(AppEvent appEvent);

		[OperationContract]
		void FlushData(AppEventType eventType, int eventId);
	}
}

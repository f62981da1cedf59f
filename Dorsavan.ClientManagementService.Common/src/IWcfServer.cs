using System.ServiceModel;
using Dorsavan.AppEvents;
using Dorsavan.Configuration;
using Dorsavan.Configuration.Computer;

namespace Dorsavan.ClientManagementService
{
    /// <summary>
    /// The contract between the ClientManagementService (003 WcfServer) and the workstations (005
    /// ClientManagementServiceCommunicationHelper). Every value travels as a named property of the
    /// parameters: Int1..Int3, String1..String3, Inte (integrity), CateIdVers; the reply sets Stat
    /// ("0" ok, "1" exception, "2" refused), ExcType, ErrCode, ProtVers, CateIdVersRegi.
    /// </summary>
    [ServiceContract]
    public interface IWcfServer
    {
        [OperationContract]
        void NewComunicationSecurity(Workstation workstation, ref Parameter @params);

        [OperationContract]
        void ChangeCommunicationSecurity(Workstation workstation, ref Parameter @params);

        [OperationContract]
        void CheckVersion(Workstation workstation, ref Parameter @params);

        [OperationContract]
        int StoreWaData(Workstation workstation, ref Parameter @params, byte[] waDataPart);

        [OperationContract]
        int StoreAppData(Workstation workstation, ref Parameter @params, byte[] zipFile);

        [OperationContract]
        int GetMsiFile(Workstation workstation, ref Parameter @params, out byte[] msiPart);

        [OperationContract]
        void GetSetting(Workstation workstation, ref Parameter @params, out ConfigurationPropertySet[] configurationPropertySet);
    }
}

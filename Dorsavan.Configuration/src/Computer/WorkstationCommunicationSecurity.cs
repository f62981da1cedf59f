using System;

namespace Dorsavan.Configuration.Computer
{
    /// <summary>
    /// The secret a workstation shares with the ClientManagementService (Base64, set up by
    /// NewComunicationSecurity), as its CommunicationSecurityDb keeps it.
    /// </summary>
    public class WorkstationCommunicationSecurity
    {
        public Guid WorkstationCode { get; set; }
        public string Verification { get; set; }
    }
}

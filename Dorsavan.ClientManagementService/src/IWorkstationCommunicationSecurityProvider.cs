/*
 * Declares the lookup, save and password read for workstation verification records, keyed by
 * workstation code.
 */
using System;
using Dorsavan.Configuration.Computer;

namespace Dorsavan.ClientManagementService
{
    public interface IWorkstationCommunicationSecurityProvider
    {
        WorkstationCommunicationSecurity FindByCode(Guid workstationCode);
        void Save(WorkstationCommunicationSecurity data);
        string GetPassword(Guid workstationGuid);
    }
}

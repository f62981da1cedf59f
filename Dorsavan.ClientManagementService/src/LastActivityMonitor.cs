using System;
using System.Collections.Generic;

namespace Dorsavan.ClientManagementService
{
    /// <summary>
    /// The time each workstation last called the service.
    /// </summary>
    public class LastActivityMonitor
    {
        private Dictionary<string, DateTime> _lastActivity = new Dictionary<string, DateTime>();

        public void HeartBeat(string workstationCode)
        {
            lock (_lastActivity)
            {
                _lastActivity[workstationCode ?? string.Empty] = DateTime.Now;
            }
        }
    }
}

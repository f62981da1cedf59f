/*
 * Workstation action at a Time within a workstation time frame, with the action given as
 * PowerUpActionId. Links are integer Ids, and ToString formats Time with the current culture.
 */
using System;

namespace Dorsavan.WaDbProvider.Entities
{
    public class WaDbWorkstationAction
    {
        public virtual int Id { get; protected set; }
        public virtual int WorkStationTimeFrameId { get; set; }
        public virtual int PowerUpActionId { get; set; }
        public virtual DateTime Time { get; set; }

        public override string ToString()
        {
            return string.Format("WaDbWorkstationAction: Id = {0}, WorkStationTimeFrameId = {1}, PowerUpActionId = {2}, Time = {3}",
                              Id, WorkStationTimeFrameId, PowerUpActionId, Time);
        }
    }
}

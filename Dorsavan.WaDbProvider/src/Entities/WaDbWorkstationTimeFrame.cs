/*
 * Joins a workstation Id with a time frame Id. WaDbUserTimeFrame points at this row through
 * WorkstationTimeFrameId, which places it between users and time frames.
 */
namespace Dorsavan.WaDbProvider.Entities
{
    public class WaDbWorkstationTimeFrame
    {
        public virtual int Id { get; protected set; }
        public virtual int WorkstationId { get; set; }
        public virtual int TimeFrameId { get; set; }

        public override string ToString()
        {
            return string.Format("WaDbWorkstationTimeFrame: Id = {0}, WorkstationId = {1}, TimeFrameId = {2}",
                              Id, WorkstationId, TimeFrameId);
        }
    }
}

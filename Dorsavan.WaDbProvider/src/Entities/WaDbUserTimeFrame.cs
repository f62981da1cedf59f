/*
 * Joins a user Id to a workstation time frame Id. Its Id is the value that WaDbPause,
 * WaDbWebBrowsing, WaDbForegroundApplication and WaDbUserLogging store as UserTimeFrameId.
 */
namespace Dorsavan.WaDbProvider.Entities
{
    public class WaDbUserTimeFrame
    {
        public virtual int Id { get; protected set; }
        public virtual int UserId { get; set; }
        public virtual int WorkstationTimeFrameId { get; set; }

        public override string ToString()
        {
            return string.Format("WaDbUserTimeFrame: Id = {0}, UserId = {1}, WorkstationTimeFrameId = {2}", Id,
                              UserId,
                              WorkstationTimeFrameId);
        }
    }
}

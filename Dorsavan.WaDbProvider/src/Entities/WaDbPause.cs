/*
 * Pause of a given Duration, recorded against a user time frame by its integer Id. ToString prints
 * Id, UserTimeFrameId and Duration.
 */
using FluentNHibernate.Mapping;

namespace Dorsavan.WaDbProvider.Entities
{
    public class WaDbPause
    {
        public virtual int Id { get; protected set; }
        public virtual int UserTimeFrameId { get; set; }
        public virtual int Duration { get; set; }

        public override string ToString()
        {
            return string.Format("WaDbPause: Id = {0}, UserTimeFrameId = {1}, Duration  = {2} ",
                              Id, UserTimeFrameId, Duration);
        }
    }
}

/*
 * User logging event at a point in Time. It references a user time frame, a logging action and a
 * remote by integer Ids. ToString prints all five values, with Time formatted in the current
 * culture.
 */
using System;

namespace Dorsavan.WaDbProvider.Entities
{
    public class WaDbUserLogging
    {
        public virtual int Id { get; protected set; }
        public virtual int UserTimeFrameId { get; set; }
        public virtual int LoggingActionId { get; set; }
        public virtual int RemoteId { get; set; }
        public virtual DateTime Time { get; set; }

        public override string ToString()
        {
            return string.Format(
                    "WaDbUserLogging: Id = {0}, UserTimeFrameId = {1}, LoggingActionId = {2}, RemoteId = {3}, Time = {4}",
                    Id, UserTimeFrameId, LoggingActionId, RemoteId, Time);
        }
    }
}

/*
 * Maps the user-logging entity onto tbl_UserLogging. Each property is stored in a column of the
 * same name, because no Column call overrides the default.
 */
using FluentNHibernate.Mapping;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider.Mappings
{
    public class WaDbUserLoggingMap : ClassMap<WaDbUserLogging>
    {
        public WaDbUserLoggingMap()
        {
            Table("tbl_UserLogging");
            Id(x => x.Id);
            Map(x => x.UserTimeFrameId);
            Map(x => x.LoggingActionId);
            Map(x => x.RemoteId);
            Map(x => x.Time);
        }
    }
}

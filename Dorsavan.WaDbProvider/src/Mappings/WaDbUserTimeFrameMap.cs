/*
 * Links a user to a workstation time frame in tbl_UserTimeFrame. Both are stored as plain id
 * columns rather than mapped entity references.
 */
using FluentNHibernate.Mapping;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider.Mappings
{
    public class WaDbUserTimeFrameMap : ClassMap<WaDbUserTimeFrame>
    {
        public WaDbUserTimeFrameMap()
        {
            Table("tbl_UserTimeFrame");
            Id(x => x.Id);
            Map(x => x.UserId);
            Map(x => x.WorkstationTimeFrameId);
        }
    }
}

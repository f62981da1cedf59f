/*
 * Ties a workstation id to a time frame id in tbl_WorkstationTimeFrame. User time frames and
 * workstation actions refer to these rows by their id.
 */
using FluentNHibernate.Mapping;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider.Mappings
{
    public class WaDbWorkstationTimeFrameMap : ClassMap<WaDbWorkstationTimeFrame>
    {
        public WaDbWorkstationTimeFrameMap()
        {
            Table("tbl_WorkstationTimeFrame");
            Id(x => x.Id);
            Map(x => x.WorkstationId);
            Map(x => x.TimeFrameId);
        }
    }
}

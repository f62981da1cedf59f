/*
 * Maps tbl_WorkstationAction rows, each of which records a power-up action id and its Time against
 * a workstation time frame referenced by id.
 */
using FluentNHibernate.Mapping;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider.Mappings
{
    public class WaDbWorkstationActionMap : ClassMap<WaDbWorkstationAction>
    {
        public WaDbWorkstationActionMap()
        {
            Table("tbl_WorkstationAction");
            Id(x => x.Id);
            Map(x => x.WorkStationTimeFrameId);
            Map(x => x.PowerUpActionId);
            Map(x => x.Time);
        }
    }


}

/*
 * Maps pause rows to tbl_Pause. Id, Duration and UserTimeFrameId use default same-named columns.
 */
using FluentNHibernate.Mapping;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider.Mappings
{
    public class WaDbPauseMap : ClassMap<WaDbPause>
    {
        public WaDbPauseMap()
        {
            Table("tbl_Pause");
            Id(x => x.Id);
            Map(x => x.Duration);
            Map(x => x.UserTimeFrameId);
        }
    }
}

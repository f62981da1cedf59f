/*
 * Maps time frames to tbl_TimeFrame. DateTimeFrom and DateTimeTo are stored in same-named columns.
 */
using FluentNHibernate.Mapping;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider.Mappings
{
    public class WaDbTimeFrameMap : ClassMap<WaDbTimeFrame>
    {
        public WaDbTimeFrameMap()
        {
            Table("tbl_TimeFrame");
            Id(x => x.Id);
            Map(x => x.DateTimeFrom);
            Map(x => x.DateTimeTo);
        }
    }
}

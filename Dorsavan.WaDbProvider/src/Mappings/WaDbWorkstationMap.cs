/*
 * Maps workstations onto tbl_Workstation. Unlike the other maps here, the domain is a real entity
 * reference resolved through the DomainId foreign key, while the remaining properties are scalar
 * columns.
 */
using FluentNHibernate.Mapping;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider.Mappings
{
    public class WaDbWorkstationMap : ClassMap<WaDbWorkstation>
    {
        public WaDbWorkstationMap()
        {
            Table("tbl_Workstation");
            Id(x => x.Id);
            References(x => x.Domain).Column("DomainId");
            Map(x => x.Wsid);
            Map(x => x.Dsid);
            Map(x => x.Name);
            Map(x => x.Workgroup);
            Map(x => x.WorkstationCode);

        }
    }

}

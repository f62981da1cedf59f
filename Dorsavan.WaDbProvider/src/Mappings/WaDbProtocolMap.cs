/*
 * Maps WaDbProtocol to tbl_Protocol. Id and Name use the default same-named columns.
 */
using FluentNHibernate.Mapping;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider.Mappings
{
    public class WaDbProtocolMap : ClassMap<WaDbProtocol>
    {
        public WaDbProtocolMap()
        {
            Table("tbl_Protocol");
            Id(x => x.Id);
            Map(x => x.Name);
        }
    }
}

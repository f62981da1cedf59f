/*
 * Maps WaDbIpAddress to tbl_IpAddress. Id and Name use the default same-named columns.
 */
using FluentNHibernate.Mapping;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider.Mappings
{
    public class WaDbIpAddressMap : ClassMap<WaDbIpAddress>
    {
        public WaDbIpAddressMap()
        {
            Table("tbl_IpAddress");
            Id(x => x.Id);
            Map(x => x.Name);
        }
    }
}

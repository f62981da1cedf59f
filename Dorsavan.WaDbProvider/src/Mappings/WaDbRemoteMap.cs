/*
 * Maps WaDbRemote to tbl_Remote. Id and Name use the default same-named columns.
 */
using FluentNHibernate.Mapping;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider.Mappings
{
    public class WaDbRemoteMap : ClassMap<WaDbRemote>
    {
        public WaDbRemoteMap()
        {
            Table("tbl_Remote");
            Id(x => x.Id);
            Map(x => x.Name);
        }
    }
}

/*
 * Maps WaDbApplication to tbl_Application. Id and Name use the default same-named columns.
 */
using FluentNHibernate.Mapping;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider.Mappings
{
    public class WaDbApplicationMap : ClassMap<WaDbApplication>
    {
        public WaDbApplicationMap()
        {
            Table("tbl_Application");
            Id(x => x.Id);
            Map(x => x.Name);
        }
    }
}

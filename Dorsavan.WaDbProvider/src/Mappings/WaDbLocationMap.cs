/*
 * Maps WaDbLocation to tbl_Location. Id and Name use the default same-named columns.
 */
using FluentNHibernate.Mapping;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider.Mappings
{
    public class WaDbLocationMap : ClassMap<WaDbLocation>
    {
        public WaDbLocationMap()
        {
            Table("tbl_Location");
            Id(x => x.Id);
            Map(x => x.Name);
        }
    }
}

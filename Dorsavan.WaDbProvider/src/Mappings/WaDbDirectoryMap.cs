/*
 * Maps WaDbDirectory to tbl_Directory. Id and Name use the default same-named columns.
 */
using FluentNHibernate.Mapping;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider.Mappings
{
    public class WaDbDirectoryMap : ClassMap<WaDbDirectory>
    {
        public WaDbDirectoryMap()
        {
            Table("tbl_Directory");
            Id(x => x.Id);
            Map(x => x.Name);
        }
    }
}

/*
 * Maps WaDbAppProductName to tbl_AppProductName. Id and Name use the default same-named columns.
 */
using FluentNHibernate.Mapping;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider.Mappings
{
    class WaDbAppProductNameMap : ClassMap<WaDbAppProductName>
    {
        public WaDbAppProductNameMap()
        {
            Table("tbl_AppProductName");
            Id(x => x.Id);
            Map(x => x.Name);
        }
    }
}

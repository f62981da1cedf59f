/*
 * Maps WaDbAppDescription to tbl_AppDescription. Id and Name use the default same-named columns.
 */
using FluentNHibernate.Mapping;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider.Mappings
{
    class WaDbAppDescriptionMap : ClassMap<WaDbAppDescription>
    {
        public WaDbAppDescriptionMap()
        {
            Table("tbl_AppDescription");
            Id(x => x.Id);
            Map(x => x.Name);
        }
    }
}

/*
 * Maps WaDbBrowser to tbl_Browser. Id and Name use the default same-named columns.
 */
using FluentNHibernate.Mapping;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider.Mappings
{
    public class WaDbBrowserMap : ClassMap<WaDbBrowser>
    {
        public WaDbBrowserMap()
        {
            Table("tbl_Browser");
            Id(x => x.Id);
            Map(x => x.Name);
        }
    }
}

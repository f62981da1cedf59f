/*
 * Maps WaDbAppCopyright to tbl_AppCopyright. Id and Name go to columns of the same names by
 * FluentNHibernate default.
 */
using FluentNHibernate.Mapping;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider.Mappings
{
    class WaDbAppCopyrightMap : ClassMap<WaDbAppCopyright>
    {
        public WaDbAppCopyrightMap()
        {
            Table("tbl_AppCopyright");
            Id(x => x.Id);
            Map(x => x.Name);
        }
    }
}

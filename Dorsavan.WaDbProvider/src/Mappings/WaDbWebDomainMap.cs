/*
 * Maps web domains onto tbl_WebDomain as a bare id and name pair, using property names as column
 * names.
 */
using FluentNHibernate.Mapping;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider.Mappings
{
    public class WaDbWebDomainMap : ClassMap<WaDbWebDomain>
    {
        public WaDbWebDomainMap()
        {
            Table("tbl_WebDomain");
            Id(x => x.Id);
            Map(x => x.Name);
        }

    }
}

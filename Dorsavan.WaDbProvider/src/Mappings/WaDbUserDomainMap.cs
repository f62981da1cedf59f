/*
 * Maps WaDbUserDomain to tbl_UserDomain. Id and Name use the default same-named columns.
 */
using FluentNHibernate.Mapping;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider.Mappings
{
    public class WaDbUserDomainMap : ClassMap<WaDbUserDomain>
    {
        public WaDbUserDomainMap()
        {
            Table("tbl_UserDomain");
            Id(x => x.Id);
            Map(x => x.Name);
        }
    }
}

/*
 * Maps user entities onto tbl_User. The id, domain id, name and Sid are stored in columns named
 * after their properties.
 */
using FluentNHibernate.Mapping;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider.Mappings
{
    public class WaDbUserMap : ClassMap<WaDbUser>
    {
        public WaDbUserMap()
        {
            Table("tbl_User");
            Id(x => x.Id);
            Map(x => x.UserDomainId);
            Map(x => x.Name);
            Map(x => x.Sid);
        }
    }
}

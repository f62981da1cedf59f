/*
 * Maps WaDbDomain to tbl_Domain along with its one-to-many Workstations collection.
 */
using FluentNHibernate.Mapping;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider.Mappings
{
    public class WaDbDomainMap : ClassMap<WaDbDomain>
    {
        public WaDbDomainMap()
        {
            Table("tbl_Domain");
            Id(x => x.Id);
            Map(x => x.Name);

            // Inverse leaves the DomainId key to the workstation side, which is why AddWorkstation
            // sets workstation.Domain. Cascade.All carries saves and deletes of a domain to its
            // workstations.
            HasMany(x => x.Workstations)
                .Inverse().Cascade.All().KeyColumns.Add("DomainId");
        }
    }
}

/*
 * Maps DbWorkstation to the Workstations table, with one column for each property under the
 * property's own name.
 */
using FluentNHibernate.Mapping;

using Dorsavan.AppDbProvider.Entities;

namespace Dorsavan.AppDbProvider.Mappings
{
    public class WorkstationMap : ClassMap<DbWorkstation>
    {
        public WorkstationMap()
        {
            Table("Workstations");

            // No generator is named here, unlike in EventMap, so callers do not set this key
            // themselves.
            Id(x => x.Id);


            // WorkstationDataProvider.FindByCode looks rows up by this column.
            Map(x => x.WorkstationCode);
            Map(x => x.Name);
            Map(x => x.DomainName);
            Map(x => x.Workgroup);
            Map(x => x.WSid);
            Map(x => x.DSid);
            Map(x => x.ActivityDateTime);
            Map(x => x.ClientVersion);
            Map(x => x.LastLoggedFullUserName);
            Map(x => x.LastLoggedUserSid);

        }
    }
}

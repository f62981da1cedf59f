/*
 * Maps every WaDbForegroundApplication property to a same-named column in
 * tbl_ForegroundApplication. The lookup Ids are plain int columns, not references. NHibernate
 * therefore neither joins nor cascades to those lookup tables from here.
 */
using FluentNHibernate.Mapping;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider.Mappings
{
    public class WaDbForegroundApplicationMap : ClassMap<WaDbForegroundApplication>
    {
        public WaDbForegroundApplicationMap()
        {
            Table("tbl_ForegroundApplication");
            Id(x => x.Id);
            Map(x => x.UserTimeFrameId);
            Map(x => x.DriveNameId);
            Map(x => x.DirectoryId);
            Map(x => x.ApplicationId);
            Map(x => x.AppProductNameId);
            Map(x => x.AppDescriptionId);
            Map(x => x.AppCopyrightId);
            Map(x => x.Duration);
        }
    }
}

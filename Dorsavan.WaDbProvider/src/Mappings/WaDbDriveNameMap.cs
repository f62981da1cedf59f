/*
 * Maps WaDbDriveName to tbl_DriveName. Id and Name use the default same-named columns.
 */
using FluentNHibernate.Mapping;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider.Mappings
{
    public class WaDbDriveNameMap : ClassMap<WaDbDriveName>
    {
        public WaDbDriveNameMap()
        {
            Table("tbl_DriveName");
            Id(x => x.Id);
            Map(x => x.Name);
        }
    }
}

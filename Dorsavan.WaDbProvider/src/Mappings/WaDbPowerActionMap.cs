/*
 * Maps WaDbPowerAction to tbl_PowerAction. Id and Name use the default same-named columns.
 */
using FluentNHibernate.Mapping;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider.Mappings
{
    public class WaDbPowerActionMap : ClassMap<WaDbPowerAction>
    {
        public WaDbPowerActionMap()
        {
            Table("tbl_PowerAction");
            Id(x => x.Id);
            Map(x => x.Name);
        }
    }
}

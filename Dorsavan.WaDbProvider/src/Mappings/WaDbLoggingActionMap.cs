/*
 * Maps WaDbLoggingAction to tbl_LoggingAction. Id and Name use the default same-named columns.
 */
using FluentNHibernate.Mapping;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider.Mappings
{
    public class WaDbLoggingActionMap : ClassMap<WaDbLoggingAction>
    {
        public WaDbLoggingActionMap()
        {
            Table("tbl_LoggingAction");
            Id(x => x.Id);
            Map(x => x.Name);
        }
    }
}

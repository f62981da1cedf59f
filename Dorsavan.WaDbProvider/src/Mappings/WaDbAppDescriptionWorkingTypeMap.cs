/*
 * Maps app description and working type links to tbl_AppDescriptionWorkingType with lazy proxies
 * and explicit column names. A null UserId writes NULL, while the other two Ids are declared not
 * nullable.
 */
using System;
using FluentNHibernate.Mapping;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider.Mappings
{
    public class WaDbAppDescriptionWorkingTypeMap : ClassMap<WaDbAppDescriptionWorkingType>
    {
        public WaDbAppDescriptionWorkingTypeMap()
        {
            Table("tbl_AppDescriptionWorkingType");
            LazyLoad();
            // Identity means the database assigns Id on insert. A new object therefore holds Id 0
            // until it is saved.
            Id(x => x.Id).GeneratedBy.Identity().Column("Id");
            Map(x => x.UserId).Column("UserId");
            Map(x => x.WorkingTypeId).Column("WorkingTypeId").Not.Nullable();
            Map(x => x.AppDescriptionId).Column("AppDescriptionId").Not.Nullable();
        }
    }
}

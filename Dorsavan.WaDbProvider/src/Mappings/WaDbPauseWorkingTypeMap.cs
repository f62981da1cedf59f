/*
 * Maps pause and working type links to tbl_PauseWorkingType with lazy loading and an identity Id.
 * Both WorkingTypeId and PauseId are declared not nullable, so both must be set before saving.
 */
using System;
using FluentNHibernate.Mapping;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider.Mappings
{
    public class WaDbPauseWorkingTypeMap : ClassMap<WaDbPauseWorkingType>
    {
        public WaDbPauseWorkingTypeMap()
        {
            Table("tbl_PauseWorkingType");
            LazyLoad();
            Id(x => x.Id).GeneratedBy.Identity().Column("Id");
            Map(x => x.WorkingTypeId).Column("WorkingTypeId").Not.Nullable();
            Map(x => x.PauseId).Column("PauseId").Not.Nullable();
        }
    }
}

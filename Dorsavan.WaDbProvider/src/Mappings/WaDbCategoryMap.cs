/*
 * Maps WaDbCategory to tbl_Category with lazy loading and a database identity Id. WorkingTypeId is
 * declared not nullable, while Name has no such constraint.
 */
using FluentNHibernate.Mapping;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider.Mappings
{
    public class WaDbCategoryMap : ClassMap<WaDbCategory>
    {
        public WaDbCategoryMap()
        {
            Table("tbl_Category");
            LazyLoad();
            Id(x => x.Id).GeneratedBy.Identity().Column("Id");
            Map(x => x.Name).Column("Name");
            Map(x => x.WorkingTypeId).Column("WorkingTypeId").Not.Nullable();
        }
    }
}

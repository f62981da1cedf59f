/*
 * Maps to tbl_CategoryWebDomain with lazy loading and an identity Id. CategoryId is a nullable
 * int, so a row can be stored with NULL there. Domain is a plain string column.
 */
using FluentNHibernate.Mapping;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider.Mappings
{
    public class WaDbCategoryWebDomainMap : ClassMap<WaDbCategoryWebDomain>
    {
        public WaDbCategoryWebDomainMap()
        {
            Table("tbl_CategoryWebDomain");
            LazyLoad();
            Id(x => x.Id).GeneratedBy.Identity().Column("Id");
            Map(x => x.CategoryId).Column("CategoryId");
            Map(x => x.Domain).Column("Domain");
        }
    }
}

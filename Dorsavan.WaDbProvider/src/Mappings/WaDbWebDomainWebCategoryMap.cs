/*
 * Maps the tbl_WebDomainWebCategoryDomain rows, each of which pairs a web domain id with a web
 * category domain id. Both ids are required.
 */
using FluentNHibernate.Mapping;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider.Mappings
{
	public class WaDbWebDomainWebCategoryMap : ClassMap<WaDbWebDomainWebCategoryDomain>
	{
		public WaDbWebDomainWebCategoryMap()
		{
			Table("tbl_WebDomainWebCategoryDomain");
			LazyLoad();

			// With Identity, the database assigns the id on insert.
			Id(x => x.Id).GeneratedBy.Identity().Column("Id");
			Map(x => x.WebDomainId).Column("WebDomainId").Not.Nullable();
			Map(x => x.WebCategoryDomainId).Column("WebCategoryDomainId").Not.Nullable();
		}

	}
}

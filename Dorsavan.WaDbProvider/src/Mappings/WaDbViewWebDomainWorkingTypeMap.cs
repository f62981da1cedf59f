/*
 * Maps entities onto the view_WebDomainWorkingType view, which exposes a user id, a working type
 * id and a web domain id plus an IsSetByUser flag.
 */
using FluentNHibernate.Mapping;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider.Mappings
{
	public class WaDbViewWebDomainWorkingTypeMap : ClassMap<WaDbViewWebDomainWorkingType>
	{
		public WaDbViewWebDomainWorkingTypeMap()
		{
			Table("view_WebDomainWorkingType");
			// With LazyLoad, NHibernate may return proxies that load the row only when first
			// accessed.
			LazyLoad();

			Id(x => x.Id).GeneratedBy.Identity().Column("Id");
			Map(x => x.UserId).Column("UserId");
			Map(x => x.WorkingTypeId).Column("WorkingTypeId").Not.Nullable();
			Map(x => x.WebDomainId).Column("WebDomainId").Not.Nullable();
			Map(x => x.IsSetByUser).Column("IsSetByUser");
		}
	}
}

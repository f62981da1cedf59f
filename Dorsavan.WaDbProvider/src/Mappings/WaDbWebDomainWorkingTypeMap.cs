/*
 * Maps tbl_WebDomainWorkingType rows, each of which assigns a working type to a web domain along
 * with a user id.
 */
using FluentNHibernate.Mapping;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider.Mappings
{
	public class WaDbWebDomainWorkingTypeMap : ClassMap<WaDbWebDomainWorkingType>
	{
		public WaDbWebDomainWorkingTypeMap()
		{
			Table("tbl_WebDomainWorkingType");
			LazyLoad();

			Id( x => x.Id).GeneratedBy.Identity().Column("Id");
			// Unlike the other two ids, UserId is not marked Not.Nullable, so a generated schema
			// lets it be null.
			Map(x => x.UserId).Column("UserId");
			Map(x => x.WorkingTypeId).Column("WorkingTypeId").Not.Nullable();
			Map(x => x.WebDomainId).Column("WebDomainId").Not.Nullable();
		}
		
	}
}

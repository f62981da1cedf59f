/*
 * Maps working types onto tbl_WorkingType, with ids generated by the database and lazy loading.
 */
using System;
using FluentNHibernate.Mapping;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider.Mappings
{
	public class WaDbWorkingTypeMap : ClassMap<WaDbWorkingType>
	{
		public WaDbWorkingTypeMap()
		{
			Table("tbl_WorkingType");
			LazyLoad();

			Id( x => x.Id).GeneratedBy.Identity().Column("Id");

			// In a generated schema, the name is required and must be unique across working types.
			Map(x => x.Name).Column("Name").Not.Nullable().Unique();
		}

	}
}

/*
 * Maps DbEvent to the Events table, with one column for each property.
 */
using System;

using Dorsavan.AppDbProvider.Entities;

using FluentNHibernate.Mapping;

namespace Dorsavan.AppDbProvider.Mappings
{
    public class EventMap : ClassMap<DbEvent>
    {
        public EventMap()
        {
            Table("Events"); // maps the class to the Events table
            
            // With Assigned, NHibernate never generates this key; the id passed to the DbEvent
            // constructor is stored as it is.
            Id(x => x.Id).GeneratedBy.Assigned();

            Map(x => x.Type);
            Map(x => x.Description);
            Map(x => x.Category);
        }
    }
}

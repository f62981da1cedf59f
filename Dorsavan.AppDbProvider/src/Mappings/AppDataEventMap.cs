/*
 * Maps DbAppDataEvent to the AppDataEvents table. It uses the foreign keys WorkstationId and
 * EventId, and one column for each other property, named after the property.
 */
using System;

using Dorsavan.AppDbProvider.Entities;

using FluentNHibernate.Mapping;

namespace Dorsavan.AppDbProvider.Mappings
{
    public class AppDataEventMap : ClassMap<DbAppDataEvent>
    {
        public AppDataEventMap()
        {
            Table("AppDataEvents"); // maps the class to the AppDataEvents table

            Id(x => x.Id);

            // Not.LazyLoad loads the referenced workstation and event as real objects rather than
            // proxies, so they can still be read after the session ends.
            References(x => x.Workstation).Column("WorkstationId").Not.LazyLoad();
            References(x => x.Event).Column("EventId").Not.LazyLoad();

            Map(x => x.DateTime);
            Map(x => x.XmlFileName);
            Map(x => x.AppEventNr);
        }
    }
}

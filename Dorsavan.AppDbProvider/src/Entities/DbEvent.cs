/*
 * Describes one kind of event by type, description and category. Its Id is given by the caller
 * rather than generated, matching the Assigned generator in EventMap.
 */
using System;
using System.Linq;

using FluentNHibernate;

namespace Dorsavan.AppDbProvider.Entities
{
    public class DbEvent
    {
        //Id
        public virtual int Id { get; protected set; }
        
        //Type
        public virtual string Type { get; set; }

        //Desctiption
        public virtual string Description { get; set; }
        
        //Where from(Event from CategoryName)
        public virtual string Category { get; set; }
        
        /// <summary>
        /// NHibernate uses this parameterless constructor when it loads rows. It is protected, so
        /// other code has to pass an id.
        /// </summary>
        protected DbEvent()
        {
        }


        /// <summary>
        /// Event
        /// </summary>
        public DbEvent(int id)
        {
            Id = id;
        }
        
        /// <summary>
        /// Null strings print as empty, for example "Event: Id = 2, Type = , Description = ,
        /// Category = ".
        /// </summary>
        public override string ToString()
        {
            return string.Format("Event: Id = {0}, Type = {1}, Description = {2}, Category = {3}",
                Id, Type, Description, Category);
        }

    }//class
}//namespace

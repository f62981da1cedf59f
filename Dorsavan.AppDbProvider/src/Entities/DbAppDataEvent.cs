/*
 * Holds one recorded application data event: the workstation and event it refers to, a time, an
 * XML file name and an event number, stored through AppDataEventMap.
 */
using System;

using FluentNHibernate;

namespace Dorsavan.AppDbProvider.Entities
{
    public class DbAppDataEvent
    {
        //Id
        public virtual int Id { get; protected set; }

        //DbWorkstation
        public virtual DbWorkstation Workstation { get; set; }

        //DbEvent
        public virtual DbEvent Event{ get; set; }

        //DateTime
        public virtual DateTime DateTime { get; set; }

        //XMLFileName
        public virtual string XmlFileName { get; set; }

        //AppEventNr
        public virtual int AppEventNr { get; set; }

        /// <summary>
        /// Shows only the Id, for example "AppDataEvent: Id = 5", so it never reads the referenced
        /// workstation or event.
        /// </summary>
        public override string ToString()
        {
            return string.Format("AppDataEvent: Id = {0}", Id);
        }//tostring

        
    }//class
}//namespace

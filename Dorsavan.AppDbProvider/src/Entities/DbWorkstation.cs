/*
 * Carries one workstation's identity and last known state: a GUID code, name, domain and
 * workgroup, two identifier strings, last activity time, client version and the last logged-on
 * user. Members are virtual so NHibernate can proxy the class. Id has a protected setter and is
 * filled in by NHibernate on save or load.
 */
using System;

using FluentNHibernate;

namespace Dorsavan.AppDbProvider.Entities
{
    public class DbWorkstation
    {
        // Id
        public virtual int Id { get; protected set; }

        // WorkstationCode
        public virtual Guid WorkstationCode { get; set; }

        // Name
        public virtual string Name { get; set; }

        // DomainName
        public virtual string DomainName { get; set; }

        // Workgroup
        public virtual string Workgroup { get; set; }

        // WSid
        public virtual string WSid { get; set; }

        // DSid
        public virtual string DSid { get; set; }

        // ActivityDateTime
        public virtual DateTime ActivityDateTime { get; set; }

        // ClientVersion
        public virtual string ClientVersion { get; set; }

        // LastLoggedFullUserName
        public virtual string LastLoggedFullUserName { get; set; }

        // LastLoggedUserSid
        public virtual string LastLoggedUserSid { get; set; }


        /// <summary>
        /// Prints only the Id, code and name, for example "Workstation: Id = 3, WorkstationCode =
        /// &lt;guid&gt;, Name = PC1". An object that has not been saved shows Id = 0.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Workstation: Id = {0}, WorkstationCode = {1}, Name = {2}",
                Id, WorkstationCode, Name);
        }

    }//class
}//namespace

/*
 * Domain with a Name and the workstations that belong to it. The constructor starts Workstations
 * as an empty list, so AddWorkstation never adds to null.
 */
using System.Collections.Generic;

namespace Dorsavan.WaDbProvider.Entities
{
    public class WaDbDomain
    {
        public virtual int Id { get; set; }
        public virtual string Name { get; set; }
        public virtual IList<WaDbWorkstation> Workstations { get; set; }

        public WaDbDomain()
        {
            Workstations = new List<WaDbWorkstation>();
        }

        public override string ToString()
        {
            return string.Format("WaDbDomain: Id = {0}, Name = {1}", Id, Name);
        }

        /// <summary>
        /// Sets the workstation's back-reference before adding it to the list, so both sides agree.
        /// A null argument throws at the first line, and adding the same workstation twice lists it
        /// twice.
        /// </summary>
        public virtual void AddWorkstation(WaDbWorkstation workstation)
        {
            workstation.Domain = this;
            Workstations.Add(workstation);
        }
    }
}

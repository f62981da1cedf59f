/*
 * Workstation that belongs to a WaDbDomain through an object reference, which
 * WaDbDomain.AddWorkstation sets. Wsid, Dsid, Name, Workgroup and WorkstationCode are plain
 * strings. ToString shows the domain by its Name. When Domain is null the null check leaves that
 * slot empty instead of throwing.
 */
namespace Dorsavan.WaDbProvider.Entities
{
    public class WaDbWorkstation
    {
        public virtual int Id { get; set; }
        public virtual WaDbDomain Domain { get; set; }
        public virtual string Wsid { get; set; }
        public virtual string Dsid { get; set; }
        public virtual string Name { get; set; }
        public virtual string Workgroup { get; set; }
        public virtual string WorkstationCode { get; set; }

        public override string ToString()
        {
            return string.Format(
                    "WaDbWorkstation: Id = {0}, DomainId = {1}, Wsid = {2}, Dsid = {3}, Name = {4}, Workgroup = {5}, WorkstationCode = {6}",
                    Id, Domain != null ? Domain.Name : null, Wsid, Dsid, Name, Workgroup, WorkstationCode);
        }
    }
}

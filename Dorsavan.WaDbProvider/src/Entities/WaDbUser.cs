/*
 * User with a Name and a Sid, plus an integer UserDomainId rather than an object reference.
 * ToString labels the Sid value as "SID".
 */
namespace Dorsavan.WaDbProvider.Entities
{
    public class WaDbUser
    {
        public virtual int Id { get; protected set; }
        public virtual int UserDomainId { get; set; }
        public virtual string Name { get; set; }
        public virtual string Sid { get; set; }

        public override string ToString()
        {
            return string.Format("WaDbUser: Id = {0}, UserDomainId = {1}, Name = {2}, SID = {3}",
                              Id, UserDomainId, Name, Sid);
        }
    }
}

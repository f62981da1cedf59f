/*
 * User domain row with Id and Name. The Id setter is protected, so callers only read it.
 */
namespace Dorsavan.WaDbProvider.Entities
{
    public class WaDbUserDomain
    {
        public virtual int Id { get; protected set; }
        public virtual string Name { get; set; }

        public override string ToString()
        {
            return string.Format("WaDbUserDomain: Id = {0}, Name = {1}", Id, Name);
        }
    }
}

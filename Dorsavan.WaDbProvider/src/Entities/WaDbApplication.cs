/*
 * Application name row with Id and Name. Callers can read Id, but the protected setter keeps them
 * from assigning it.
 */
namespace Dorsavan.WaDbProvider.Entities
{
    public class WaDbApplication
    {
        public virtual int Id { get; protected set; }
        public virtual string Name { get; set; }

        public override string ToString()
        {
            return string.Format("WaDbApplication: Id = {0}, Name = {1}", Id, Name);
        }
    }
}

/*
 * Directory name row. ToString renders Id and Name, and a null Name prints as empty text.
 */
namespace Dorsavan.WaDbProvider.Entities
{
    public class WaDbDirectory
    {
        public virtual int Id { get; protected set; }
        public virtual string Name { get; set; }

        public override string ToString()
        {
            return string.Format("WaDbDirectory: Id = {0}, Name = {1}", Id, Name);
        }
    }
}

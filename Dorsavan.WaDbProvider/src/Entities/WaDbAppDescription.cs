/*
 * Application description row with an Id and a Name. ToString prints both, e.g.
 * "WaDbAppDescription: Id = 3, Name = Editor".
 */
namespace Dorsavan.WaDbProvider.Entities
{
    public class WaDbAppDescription
    {
        public virtual int Id { get; protected set; }
        public virtual string Name { get; set; }

        public override string ToString()
        {
            return string.Format("WaDbAppDescription: Id = {0}, Name = {1}", Id, Name);
        }
    }
}

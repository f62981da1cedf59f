/*
 * Application product name row. Its Id has a protected setter, so only the class, subclasses or
 * NHibernate assign it.
 */
namespace Dorsavan.WaDbProvider.Entities
{
    public class WaDbAppProductName
    {
        public virtual int Id { get; protected set; }
        public virtual string Name { get; set; }

        public override string ToString()
        {
            return string.Format("WaDbAppProductName: Id = {0}, Name = {1}", Id, Name);
        }
    }
}

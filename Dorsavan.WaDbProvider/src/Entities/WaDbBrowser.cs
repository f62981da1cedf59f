/*
 * Browser name row with Id and Name. All members are virtual, so NHibernate can proxy the class.
 */
namespace Dorsavan.WaDbProvider.Entities
{
    public class WaDbBrowser
    {
        public virtual int Id { get; protected set; }
        public virtual string Name { get; set; }

        public override string ToString()
        {
            return string.Format("WaDbBrowser: Id = {0}, Name = {1}", Id, Name);
        }
    }
}

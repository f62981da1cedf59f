/*
 * Category with a Name and a WorkingTypeId. Here Id is publicly settable.
 */
namespace Dorsavan.WaDbProvider.Entities
{
    public class WaDbCategory
    {
        public virtual int Id { get; set; }
        public virtual string Name { get; set; }
        public virtual int WorkingTypeId { get; set; }
    }
}

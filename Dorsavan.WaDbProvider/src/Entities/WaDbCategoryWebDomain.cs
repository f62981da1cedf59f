/*
 * Pairs a domain string with a nullable CategoryId. Id is publicly settable.
 */
namespace Dorsavan.WaDbProvider.Entities
{
    public class WaDbCategoryWebDomain
    {
        public virtual int Id { get; set; }
        public virtual int? CategoryId { get; set; }
        public virtual string Domain { get; set; }
    }
}

/*
 * Links a web domain Id to a web category domain Id. Id is publicly settable.
 */
namespace Dorsavan.WaDbProvider.Entities
{
    public class WaDbWebDomainWebCategoryDomain
    {
        public virtual int Id { get; set; }
        public virtual int WebDomainId { get; set; }
        public virtual int WebCategoryDomainId { get; set; }
    }
}

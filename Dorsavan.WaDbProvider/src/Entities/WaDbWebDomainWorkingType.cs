/*
 * Assigns a working type to a web domain. UserId may be null, and Id is publicly settable.
 */
namespace Dorsavan.WaDbProvider.Entities
{
    public class WaDbWebDomainWorkingType
    {
        public virtual int Id { get; set; }
        public virtual int? UserId { get; set; }
        public virtual int WorkingTypeId { get; set; }
        public virtual int WebDomainId { get; set; }
    }
}

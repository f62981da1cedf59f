/*
 * Row pairing a web domain with a working type and a nullable UserId. IsSetByUser is held as a
 * string, not a bool.
 */
namespace Dorsavan.WaDbProvider.Entities
{
    public class WaDbViewWebDomainWorkingType
    {
        public virtual int Id { get; set; }
        public virtual int? UserId { get; set; }
        public virtual int WorkingTypeId { get; set; }
        public virtual int WebDomainId { get; set; }
        public virtual string IsSetByUser { get; set; }
    }
}

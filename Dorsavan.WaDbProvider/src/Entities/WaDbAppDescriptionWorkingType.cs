/*
 * Links a working type to an app description. UserId is nullable, and the other two keys are plain
 * ints.
 */
namespace Dorsavan.WaDbProvider.Entities
{
    public class WaDbAppDescriptionWorkingType
    {
        public virtual int Id { get; set; }
        public virtual int? UserId { get; set; }
        public virtual int WorkingTypeId { get; set; }
        public virtual int AppDescriptionId { get; set; }
    }
}

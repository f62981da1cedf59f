/*
 * Links a pause to a working type by their integer Ids. Id is publicly settable.
 */
namespace Dorsavan.WaDbProvider.Entities
{
    public class WaDbPauseWorkingType
    {
        public virtual int Id { get; set; }
        public virtual int WorkingTypeId { get; set; }
        public virtual int PauseId { get; set; }
    }
}

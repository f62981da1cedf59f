/*
 * Working type with a publicly settable Id and a Name. It has no ToString override.
 */
namespace Dorsavan.WaDbProvider.Entities
{
    public class WaDbWorkingType
    {
        public virtual int Id { get; set; }
        public virtual string Name { get; set; }
    }
}

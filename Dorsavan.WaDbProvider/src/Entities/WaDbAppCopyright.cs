namespace Dorsavan.WaDbProvider.Entities
{
    public class WaDbAppCopyright
    {
        /// <summary>
        /// The protected setter stops code outside this class and its subclasses from assigning Id.
        /// </summary>
        public virtual int Id { get; protected set; }
        public virtual string Name { get; set; }

        public override string ToString()
        {
            return string.Format("WaDbAppCopyright: Id = {0}, Name = {1}", Id, Name);
        }
    }
}

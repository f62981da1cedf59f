/*
 * Time frame with a start DateTimeFrom and an end DateTimeTo. Nothing here checks that From comes
 * before To. ToString formats both dates with the current culture.
 */
using System;

namespace Dorsavan.WaDbProvider.Entities
{
    public class WaDbTimeFrame
    {
        public virtual int Id { get; protected set; }
        public virtual DateTime DateTimeFrom { get; set; }
        public virtual DateTime DateTimeTo { get; set; }

        public override string ToString()
        {
            return string.Format("WaDbTimeFrame: Id = {0}, DateTimeFrom = {1}, DateTimeTo = {2}", Id, DateTimeFrom,
                              DateTimeTo);
        }
    }
}

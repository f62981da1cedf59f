/*
 * A computer entry: shared Id and Name plus a last-activity time.
 */
using System;

namespace Talderia.Dorsavan.Data
{
    public class Computer : UserOrComputer
    {
        public DateTime LastActivity { get; set; }
    }
}

/*
 * Shared base giving users and computers a numeric Id and Name.
 */
using System;

namespace Talderia.Dorsavan.Data
{
    public abstract class UserOrComputer
    {
        public long Id { get; set; }
        public String Name { get; set; }
    }
}

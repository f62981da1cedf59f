/*
 * A user entry: shared Id and Name plus a domain name.
 */
using System;

namespace Talderia.Dorsavan.Data
{
    public class User : UserOrComputer
    {
        public String DomainName { get; set; }
    }
}

/*
 * A console entry point that parses a sample number and prints CheckLicenceNumber's result for it,
 * using the install date from the stores.
 */
using System;

namespace Licence
{
    class Test
    {
        private static void Main(string[] args)
        {
            var l = new LicenceNumber("XXXXXX-XXXXXX-XXXXXX");
            Console.WriteLine(LicenceUtils.CheckLicenceNumber("XXXXXX-XXXXXX-XXXXXX"));
        }
    }
}

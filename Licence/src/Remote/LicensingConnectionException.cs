/*
 * The exception LicenceUtils throws when the licensing service cannot be reached, or when it
 * answers with status -1 or -2.
 */
using System;

namespace Licence.Remote
{
    public class LicensingConnectionException : Exception
    {
        public LicensingConnectionException(string message)
            : base(message)
        {
        }

        public LicensingConnectionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

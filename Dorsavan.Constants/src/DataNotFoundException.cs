using System;
using System.Runtime.Serialization;

namespace Dorsavan.Constants
{
    /// <summary>
    /// Thrown when stored data that is required is not there.
    /// </summary>
    [Serializable]
    public class DataNotFoundException : Exception
    {
        public DataNotFoundException(string message)
            : base(message)
        {
        }

        public DataNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected DataNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}

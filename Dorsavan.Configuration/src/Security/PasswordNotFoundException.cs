/*
 * Exception for a password that cannot be found, deriving from DataNotFoundException so it carries
 * that base type.
 */
using System;
using System.Runtime.Serialization;

namespace Dorsavan.Configuration.Security
{
    using Dorsavan.Constants;

    public class PasswordNotFoundException : DataNotFoundException
    {
        /// <summary>
        /// Supplies a fixed message so callers can throw without text.
        /// </summary>
        public PasswordNotFoundException() : this("Password not found.")
        {
        }

        public PasswordNotFoundException(string message) : this(message, null)
        {
        }

        public PasswordNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Lets the exception be rebuilt from serialized data by the base class.
        /// </summary>
        public PasswordNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

}

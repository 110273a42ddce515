/*
 * Defines an exception type with the standard four constructors, including the protected one used
 * for serialization, so it can be thrown with a message and an inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace Mimerex.Custom.Apps.WebService.Exceptions
{
    public class AuthException : Exception
    {
        public AuthException()
        {
        }

        public AuthException(string message) : base(message)
        {
        }

        public AuthException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected AuthException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}

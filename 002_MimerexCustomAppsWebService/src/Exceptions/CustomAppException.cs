/*
 * Defines the exception that the controllers and ActivationAttribute throw for custom-app
 * failures, often wrapping the original exception as its inner exception; the protected
 * constructor supports serialization.
 */
using System;
using System.Runtime.Serialization;
using System.Web;

namespace Mimerex.Custom.Apps.WebService.Exceptions
{
    public class CustomAppException : Exception
    {
        public CustomAppException()
        {
        }

        public CustomAppException(string message) : base(message)
        {
        }

        public CustomAppException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected CustomAppException(SerializationInfo info, StreamingContext context) : base(info, context)
        {

        }
    }
}

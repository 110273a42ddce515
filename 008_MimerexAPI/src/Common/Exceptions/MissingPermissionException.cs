namespace Mimerex.API.Common.Exceptions
{
    /// <summary>
    /// Represents an exception thrown when an application doesn't have permission to access a resource.
    /// </summary>
    public class MissingPermissionException : Exception
    {
        /// <summary>
        /// Represents an exception thrown when an application doesn't have permission to access a resource.
        /// </summary>
        public MissingPermissionException()
        {
        }

        /// <summary>
        /// Represents an exception thrown when an application doesn't have permission to access a resource.
        /// </summary>
        /// <param name="message">The message that provides the detailed reason of the exception.</param>
        public MissingPermissionException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Represents an exception thrown when an application doesn't have permission to access a resource.
        /// </summary>
        /// <param name="message">The message that provides the detailed reason of the exception.</param>
        /// <param name="innerException">Inner Exception</param>
        public MissingPermissionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

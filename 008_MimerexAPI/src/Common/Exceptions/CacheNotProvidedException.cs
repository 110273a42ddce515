namespace Mimerex.API.Common.Exceptions
{
    /// <summary>
    /// Represents an exception thrown when a cache is not provided where it is required for a certain operation.
    /// </summary>
    public class CacheNotProvidedException : Exception
    {
        /// <summary>
        /// Represents an exception thrown when a cache is not provided where it is required for a certain operation.
        /// </summary>
        public CacheNotProvidedException()
        {
        }

        /// <summary>
        /// Represents an exception thrown when a cache is not provided where it is required for a certain operation.
        /// </summary>
        /// <param name="message">The message that provides the detailed reason of the exception.</param>
        public CacheNotProvidedException(string message)
            : base(message)
        {
        }
        
        /// <summary>
        /// Represents an exception thrown when a cache is not provided where it is required for a certain operation.
        /// </summary>
        /// <param name="message">The message that provides the detailed reason of the exception.</param>
        /// <param name="innerException">Inner Exception</param>
        public CacheNotProvidedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

namespace Mimerex.API.Common.Exceptions
{
    /// <summary>
    /// Represents an exception thrown when the request fails, because an operator is setting up a new service.
    /// </summary>
    public class TranslationServiceOverloadedException : Exception
    {
        /// <summary>
        /// Represents an exception thrown when the request fails, because an operator is setting up a new service.
        /// </summary>
        public TranslationServiceOverloadedException()
        {
        }

        /// <summary>
        /// Represents an exception thrown when the request fails, because an operator is setting up a new service.
        /// </summary>
        /// <param name="message">The message that provides the detailed reason of the exception.</param>
        public TranslationServiceOverloadedException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Represents an exception thrown when the request fails, because an operator is setting up a new service.
        /// </summary>
        /// <param name="message">The message that provides the detailed reason of the exception.</param>
        /// <param name="innerException">Inner Exception</param>
        public TranslationServiceOverloadedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

namespace Mimerex.API.Common.Exceptions
{
    /// <summary>
    /// Represents an exception thrown when the request fails, because the request contents are too large.
    /// </summary>
    public class TranslationRequestLenghtExceeded : Exception
    {
        /// <summary>
        /// Represents an exception thrown when the request fails, because the request contents are too large.
        /// </summary>
        public TranslationRequestLenghtExceeded()
        {
        }

        /// <summary>
        /// Represents an exception thrown when the request fails, because the request contents are too large.
        /// </summary>
        /// <param name="message">The message that provides the detailed reason of the exception.</param>
        public TranslationRequestLenghtExceeded(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Represents an exception thrown when the request fails, because the request contents are too large.
        /// </summary>
        /// <param name="message">The message that provides the detailed reason of the exception.</param>
        /// <param name="innerException">Inner Exception</param>
        public TranslationRequestLenghtExceeded(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

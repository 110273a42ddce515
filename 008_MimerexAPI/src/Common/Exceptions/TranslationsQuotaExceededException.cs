namespace Mimerex.API.Common.Exceptions
{
    /// <summary>
    /// Represents an exception thrown when the request fails, because the request quota has been exceeded.
    /// </summary>
    public class TranslationsQuotaExceededException : Exception
    {
        /// <summary>
        /// Represents an exception thrown when the request fails, because the request quota has been exceeded.
        /// </summary>
        public TranslationsQuotaExceededException()
        {
        }

        /// <summary>
        /// Represents an exception thrown when the request fails, because the request quota has been exceeded.
        /// </summary>
        /// <param name="message">The message that provides the detailed reason of the exception.</param>
        public TranslationsQuotaExceededException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Represents an exception thrown when the request fails, because the request quota has been exceeded.
        /// </summary>
        /// <param name="message">The message that provides the detailed reason of the exception.</param>
        /// <param name="innerException">Inner Exception</param>
        public TranslationsQuotaExceededException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

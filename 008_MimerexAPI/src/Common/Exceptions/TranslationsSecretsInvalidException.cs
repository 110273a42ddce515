namespace Mimerex.API.Common.Exceptions
{
    /// <summary>
    /// Represents an exception thrown when the request fails, because the secret key or API key provided is invalid.
    /// </summary>
    public class TranslationsSecretsInvalidException : Exception
    {
        /// <summary>
        /// Represents an exception thrown when the request fails, because the secret key or API key provided is invalid.
        /// </summary>
        public TranslationsSecretsInvalidException()
        {
        }

        /// <summary>
        /// Represents an exception thrown when the request fails, because the secret key or API key provided is invalid.
        /// </summary>
        /// <param name="message">The message that provides the detailed reason of the exception.</param>
        public TranslationsSecretsInvalidException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Represents an exception thrown when the request fails, because the secret key or API key provided is invalid.
        /// </summary>
        /// <param name="message">The message that provides the detailed reason of the exception.</param>
        /// <param name="innerException">Inner Exception</param>
        public TranslationsSecretsInvalidException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

namespace Mimerex.API.Common.Exceptions
{
    /// <summary>
    /// Represents an exception thrown when an attempt of SQL injection is recognized.
    /// </summary>
    public class SqlInjectionException : Exception
    {
        /// <summary>
        /// Represents an exception thrown when an attempt of SQL injection is recognized.
        /// </summary>
        public SqlInjectionException()
        {
        }

        /// <summary>
        /// Represents an exception thrown when an attempt of SQL injection is recognized.
        /// </summary>
        /// <param name="message">The message that provides the detailed reason of the exception.</param>
        public SqlInjectionException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Represents an exception thrown when an attempt of SQL injection is recognized.
        /// </summary>
        /// <param name="message">The message that provides the detailed reason of the exception.</param>
        /// <param name="inner">Inner Exception</param>
        public SqlInjectionException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}

namespace Mimerex.API.Common.Exceptions
{
    /// <summary>
    /// Represents an exception thrown by periodic alerts.
    /// </summary>
    public class PeriodicAlertException : Exception
    {
        /// <summary>
        /// The three usual constructors, each only forwarding its arguments to Exception.
        /// </summary>
        public PeriodicAlertException() { }

        public PeriodicAlertException(string message) : base(message) { }

        public PeriodicAlertException(string message, Exception innerException) : base(message, innerException) { }

    }
}

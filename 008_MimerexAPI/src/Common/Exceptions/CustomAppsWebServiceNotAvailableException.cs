namespace Mimerex.API.Common.Exceptions
{
    /// <summary>
    ///  Represents an exception thrown when service can't reach customapps.
    /// </summary>
    public class CustomAppsWebServiceNotAvailableException : Exception
    {
        /// <summary>
        /// The three usual exception constructors; none adds state beyond what Exception already
        /// carries.
        /// </summary>
        public CustomAppsWebServiceNotAvailableException() { }

        public CustomAppsWebServiceNotAvailableException(string message) : base(message) { }

        public CustomAppsWebServiceNotAvailableException(string message, Exception innerException) : base(message, innerException) { }

    }
}

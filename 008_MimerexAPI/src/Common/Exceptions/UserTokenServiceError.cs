namespace Mimerex.API.Common.Exceptions
{
    /// <summary>
    /// Represents an exception thrown when the request fails, because of <c>UserTokenService</c>
    /// </summary>
    public class UserTokenServiceError : Exception
    {
        /// <summary>
        /// Only the message-and-codes constructor sets this; the other two constructors leave it
        /// null.
        /// </summary>
        public IEnumerable<int> ErrorCodes { get; private set; }
        
        public UserTokenServiceError()
        {
        }

        public UserTokenServiceError(string message, IEnumerable<int> errorCodes) : base(message)
            => ErrorCodes = errorCodes;

        public UserTokenServiceError(string message, Exception innerException) : base(message, innerException)
        {
        }
            
    }
}

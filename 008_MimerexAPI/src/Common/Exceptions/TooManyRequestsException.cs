using System.Net.Http;

namespace Mimerex.API.Common.Exceptions
{
    /// <summary>
    /// Derives from HttpRequestException, so any catch for HttpRequestException also catches this
    /// throttling case.
    /// </summary>
    internal class TooManyRequestsException : HttpRequestException
    {
        /// <summary>
        /// Retry-After received from header or body of the response.<br/>
        /// If get from header it is usually in format <c>dd-mm-yyyy hh:mm:ss GMT</c>, need's converting to <see cref="TimeSpan"/>.<br/>
        /// If get from body it is usually in response body as double.
        /// </summary>
        public TimeSpan? RetryAfter { get; }

        /// <summary>
        /// Indicate when was in last request scheduled.
        /// </summary>
        public TimeSpan? LastWaitingTime { get; set; } = null;

        /// <summary>
        /// RetryAfter is fixed at construction and may be null when no retry hint was given;
        /// LastWaitingTime stays settable afterwards.
        /// </summary>
        public TooManyRequestsException(TimeSpan? retryAfter) : base() 
            => RetryAfter = retryAfter;

        public TooManyRequestsException(string message, TimeSpan? retryAfter) : base(message) 
            => RetryAfter = retryAfter;

        public TooManyRequestsException(string message, Exception innerException, TimeSpan? retryAfter) : base(message, innerException) 
            => RetryAfter = retryAfter;

    }
}

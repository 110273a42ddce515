/*
 * An HttpRequestException subtype that adds an optional retry delay, fixed at construction by
 * every constructor. It also has a settable LastWaitingTime that callers can fill in later.
 */
using System;
using System.Net.Http;

namespace Mimerex.Service.Exceptions
{
    class TooManyRequestsException : HttpRequestException
    {
        /// <summary>
        /// Null when no delay was passed; read-only after construction.
        /// </summary>
        public TimeSpan? RetryAfter { get; }
        /// <summary>
        /// The only mutable member; no constructor sets it, so it stays null until a caller assigns
        /// it.
        /// </summary>
        public TimeSpan? LastWaitingTime { get; set; }

        public TooManyRequestsException(TimeSpan? retryAfter) : base()
        {
            RetryAfter = retryAfter;
        }

        public TooManyRequestsException(string message, TimeSpan? retryAfter) : base(message)
        {
            RetryAfter = retryAfter;
        }

        public TooManyRequestsException(string message, Exception innerException, TimeSpan? retryAfter)
            : base(message, innerException)
        {
            RetryAfter = retryAfter;
        }
    }
}

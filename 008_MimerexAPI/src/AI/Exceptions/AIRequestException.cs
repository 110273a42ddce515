/*
 * Custom exception for failed AI service requests, carrying an optional HTTP status.
 */
using System;

namespace Mimerex.API.AI.Exceptions
{
    public class AIRequestException : Exception
    {
        public AIRequestException() : base() { }
        public AIRequestException(string message) : base(message) { }
        public AIRequestException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Set from the service's HTTP status by FoundryAIClient.CreateException.
        /// </summary>
        public int? StatusCode { get; set; }
    }
}

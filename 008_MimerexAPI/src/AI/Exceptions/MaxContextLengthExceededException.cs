using System;

namespace Mimerex.API.AI.Exceptions
{
    /// <summary>
    /// Represents an error raised when the input exceeds the maximum context size of the model
    /// </summary>
    public class MaxContextLengthExceededException : Exception
    {
        public MaxContextLengthExceededException() : base() { }
        public MaxContextLengthExceededException(string message) : base(message) { }
        /// <summary>
        /// FoundryAIClient raises this for 400 replies that mention the maximum input length,
        /// keeping the service error as the inner exception.
        /// </summary>
        public MaxContextLengthExceededException(string message, Exception innerException) : base(message, innerException) { }
    }
}

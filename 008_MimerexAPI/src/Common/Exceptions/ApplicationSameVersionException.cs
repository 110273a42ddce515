namespace Mimerex.API.Common.Exceptions
{
    /// <summary>
    /// Thrown when main component can't perform last patch because shared component version is same as version of last patch.
    /// </summary>
    public class ApplicationSameVersionException : Exception
    {
        /// <summary>
        /// The three usual exception constructors, each only forwarding its arguments to Exception.
        /// </summary>
        public ApplicationSameVersionException() { }

        public ApplicationSameVersionException(string message) : base(message) { }

        public ApplicationSameVersionException(string message, Exception inner) : base(message, inner) { }

    }
}

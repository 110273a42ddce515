namespace Mimerex.API.Common.Exceptions
{
    /// <summary>
    /// Thrown when main component can't perform last patch because shared component is newer than last patch.
    /// </summary>
    public class ApplicationNewerVersionException : Exception
    {
        /// <summary>
        /// The three usual exception constructors, each only forwarding its arguments to Exception.
        /// </summary>
        public ApplicationNewerVersionException() { }

        public ApplicationNewerVersionException(string message) : base(message) { }

        public ApplicationNewerVersionException(string message, Exception inner) : base(message, inner) { }

    }
}

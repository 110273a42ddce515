namespace Mimerex.API.Common.Exceptions
{
    /// <summary>
    /// Represents an exception thrown when a requested resource is not found.
    /// </summary>
    public class ResourceNotFoundException : Exception
    {
        /// <summary>
        /// Represents an exception thrown when a requested resource is not found.
        /// </summary>
        public ResourceNotFoundException()
        {
        }
    }
}

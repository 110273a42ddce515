namespace Mimerex.API.Common.Exceptions;

/// <summary>
/// Represents an exception that is thrown when a query view update cannot be completed.
/// </summary>
public class QueryViewUpdateException : Exception
{
    /// <summary>
    /// Represents an exception that is thrown when a query view update cannot be completed.
    /// </summary>
    public QueryViewUpdateException()
    {
    }

    /// <summary>
    /// Represents an exception that is thrown when a query view update cannot be completed.
    /// </summary>
    /// <param name="message">The message that provides the detailed reason of the exception.</param>
    public QueryViewUpdateException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Represents an exception that is thrown when a query view update cannot be completed. 
    /// </summary>
    /// <param name="message">The message that provides the detailed reason of the exception.</param>
    /// <param name="innerException">Inner Exception</param>
    public QueryViewUpdateException(string message, Exception innerException) : base(message, innerException)
    {
    }
}

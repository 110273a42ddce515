/*
 * Application-specific exception type offering the three usual Exception constructors, so it can
 * be caught on its own.
 */
namespace Mimerex.WebApp.Infrastructure.Exceptions;

public class RecursionThresholdException : Exception
{
    public RecursionThresholdException()
    {
    }

    public RecursionThresholdException(string message) : base(message)
    {
    }

    public RecursionThresholdException(string message, Exception innerException) : base(message, innerException)
    {
    }
}

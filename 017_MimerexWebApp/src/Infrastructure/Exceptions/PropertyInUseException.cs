/*
 * Application-specific exception type with the three usual Exception constructors, so callers can
 * catch it apart from others.
 */
namespace Mimerex.WebApp.Infrastructure.Exceptions;

public class PropertyInUseException : Exception
{
    public PropertyInUseException()
    {
    }

    public PropertyInUseException(string message) : base(message)
    {
    }

    public PropertyInUseException(string message, Exception innerException) : base(message, innerException)
    {
    }
}

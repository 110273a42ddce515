/*
 * Application-specific exception type with the three usual Exception constructors, catchable
 * separately from general exceptions.
 */
namespace Mimerex.WebApp.Infrastructure.Exceptions;

public class UserNotLoggedInException : Exception
{
    public UserNotLoggedInException()
    {
    }

    public UserNotLoggedInException(string message) : base(message)
    {
    }

    public UserNotLoggedInException(string message, Exception innerException) : base(message, innerException)
    {
    }
}

/*
 * Declares two exception types, one for custom-app failures and one for authentication failures;
 * each only forwards the three standard constructors to Exception and adds no data.
 */
namespace Mimerex.CustomApps.WebService.Exceptions
{
    public class CustomAppException : Exception
    {
        public CustomAppException() : base()
        {
        }

        public CustomAppException(string message) : base(message)
        {
        }

        public CustomAppException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class AuthException : Exception
    {
        public AuthException() : base()
        {
        }

        public AuthException(string message) : base(message)
        {
        }

        public AuthException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

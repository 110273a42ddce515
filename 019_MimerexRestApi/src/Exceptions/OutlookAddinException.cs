/*
 * Exception type for Outlook add-in failures, with optional message and inner exception.
 */
namespace Mimerex.RestApi.Exceptions
{
    public class OutlookAddinException : Exception
    {
        public OutlookAddinException()
        {
        }

        public OutlookAddinException(string message) : base(message)
        {
        }

        public OutlookAddinException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

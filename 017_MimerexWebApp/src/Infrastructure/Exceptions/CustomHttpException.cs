using System.Net;

namespace Mimerex.WebApp.Infrastructure;

/// <summary>
/// An error that ends the request with the given HTTP status; the error page shows its status code
/// and message.
/// </summary>
public class CustomHttpException : Exception
{
    public HttpStatusCode StatusCode { get; }

    public CustomHttpException(HttpStatusCode statusCode) : this(statusCode, null)
    {
    }

    public CustomHttpException(HttpStatusCode statusCode, string message) : base(message ?? statusCode.ToString())
    {
        StatusCode = statusCode;
    }

    public CustomHttpException(HttpStatusCode statusCode, string message, Exception innerException) : base(message ?? statusCode.ToString(), innerException)
    {
        StatusCode = statusCode;
    }
}

using System;

namespace Mimerex.Scim.Utils
{
    /// <summary>
    /// A SCIM request that fails with the HTTP status StatusCode (the REST API's exception filter
    /// answers with that status).
    /// </summary>
    public class HttpException : Exception
    {
        public HttpException(int statusCode, string message) : base(message)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; }
    }
}

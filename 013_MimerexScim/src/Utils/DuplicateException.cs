using System;
using System.Net;

namespace Mimerex.Scim.Utils
{
    /// <summary>
    /// A user or group that already exists: the request conflicts with it (HTTP 409).
    /// </summary>
    public class DuplicateException : HttpException
    {
        public DuplicateException(string message) : base((int)HttpStatusCode.Conflict, message)
        {
        }
    }
}

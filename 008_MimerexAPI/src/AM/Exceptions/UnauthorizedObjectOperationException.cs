using System;

namespace Mimerex.API.AM.Exceptions;

/// <summary>
/// The person has no right to the object operation.
/// </summary>
public class UnauthorizedObjectOperationException : Exception
{
    public UnauthorizedObjectOperationException() { }

    public UnauthorizedObjectOperationException(string message) : base(message) { }

    public UnauthorizedObjectOperationException(string message, Exception innerException) : base(message, innerException) { }
}

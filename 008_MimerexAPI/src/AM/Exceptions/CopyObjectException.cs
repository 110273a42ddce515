using System;

namespace Mimerex.API.AM.Exceptions;

/// <summary>
/// Copying an object failed.
/// </summary>
public class CopyObjectException : Exception
{
    public CopyObjectException() { }

    public CopyObjectException(string message) : base(message) { }

    public CopyObjectException(string message, Exception innerException) : base(message, innerException) { }
}

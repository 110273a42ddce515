using System;

namespace Mimerex.API.AM.Exceptions;

/// <summary>
/// Exporting objects failed.
/// </summary>
public class ExportException : Exception
{
    public ExportException() { }

    public ExportException(string message) : base(message) { }

    public ExportException(string message, Exception innerException) : base(message, innerException) { }
}

/*
 * Exception type for a failed object import, offering the three standard Exception constructors.
 */
using System;

namespace Mimerex.API.AM.Exceptions;

/// <summary>
/// Importing objects failed.
/// </summary>
public class ImportException : Exception
{
    public ImportException() { }

    public ImportException(string message) : base(message) { }

    /// <summary>
    /// Keeps the causing error as InnerException.
    /// </summary>
    public ImportException(string message, Exception innerException) : base(message, innerException) { }
}

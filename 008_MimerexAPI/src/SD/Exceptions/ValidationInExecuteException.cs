/*
 * An exception with the same shape as ValidationException but not derived from it, so handlers
 * that catch ValidationException do not catch it. It records an optional field name next to a
 * message that is either literal or formatted.
 */
using System;

namespace Mimerex.API.SD.Exceptions;

public class ValidationInExecuteException : Exception
{
    /// <summary>
    /// This is null from the parameterless and inner-exception constructors, empty from the
    /// message-only and format-only ones, and otherwise the given field.
    /// </summary>
    public string? Field { get; private set; }

    public ValidationInExecuteException()
    {
    }

    public ValidationInExecuteException(string message, Exception innerException) : base(message, innerException)
    {
    }

    /// <summary>
    /// Two plain strings resolve to this overload, so the first string becomes Field and the second
    /// becomes Message.
    /// </summary>
    public ValidationInExecuteException(string field, string message) : base(message)
    {
        this.Field = field;
    }

    public ValidationInExecuteException(string message) : base(message)
    {
        this.Field = string.Empty;
    }

    public ValidationInExecuteException(string field, string format, params object?[] args) : base(string.Format(format, args))
    {
        this.Field = field;
    }

    public ValidationInExecuteException(string format, params object?[] args) : base(string.Format(format, args))
    {
        this.Field = string.Empty;
    }
}

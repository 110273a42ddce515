/*
 * An exception that records the name of the field at fault next to its message. The format
 * overloads build the message with string.Format before the base constructor runs.
 */
using System;

namespace Mimerex.API.SD.Exceptions;

public class ValidationException : Exception
{
    /// <summary>
    /// This is null after the parameterless and inner-exception constructors, and empty when no
    /// field is given.
    /// </summary>
    public string? Field { get; private set; }

    public ValidationException()
    {
    }

    public ValidationException(string message, Exception innerException) : base(message, innerException)
    {
    }

    /// <summary>
    /// A call with two strings binds here rather than to the params overload, so ("x", "y") gives
    /// Field "x" and Message "y".
    /// </summary>
    public ValidationException(string field, string message) : base(message)
    {
        this.Field = field;
    }

    public ValidationException(string message) : base(message)
    {
        this.Field = string.Empty;
    }

    public ValidationException(string field, string format, params object?[] args) : base(string.Format(format, args))
    {
        this.Field = field;
    }

    /// <summary>
    /// A format string whose placeholders do not match args throws FormatException before the
    /// object exists.
    /// </summary>
    public ValidationException(string format, params object?[] args) : base(string.Format(format, args))
    {
        this.Field = string.Empty;
    }
}

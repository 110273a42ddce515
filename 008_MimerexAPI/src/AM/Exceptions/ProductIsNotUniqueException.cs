using System;

namespace Mimerex.API.AM.Exceptions;

/// <summary>
/// A product with the same properties already exists.
/// </summary>
public class ProductIsNotUniqueException : Exception
{
    public ProductIsNotUniqueException() { }

    public ProductIsNotUniqueException(string message) : base(message) { }

    public ProductIsNotUniqueException(string message, Exception innerException) : base(message, innerException) { }
}

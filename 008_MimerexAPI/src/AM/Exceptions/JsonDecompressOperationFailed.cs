using System;

namespace Mimerex.API.AM.Exceptions;

/// <summary>
/// Decompressing or deserializing compressed JSON (scan data, software library archives) failed;
/// the first underlying error is the inner exception.
/// </summary>
public class JsonDecompressOperationFailed : Exception
{
    public JsonDecompressOperationFailed() { }

    public JsonDecompressOperationFailed(string message) : base(message) { }

    public JsonDecompressOperationFailed(string message, Exception innerException) : base(message, innerException) { }
}

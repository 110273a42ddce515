namespace Mimerex.API.AM.Exceptions;

/// <summary>
/// Compressing into or extracting from a cabinet (CAB) archive failed.
/// </summary>
public class CabinetOperationFailed : Exception
{
    public CabinetOperationFailed() { }

    public CabinetOperationFailed(string message) : base(message) { }

    public CabinetOperationFailed(string message, Exception innerException) : base(message, innerException) { }
}

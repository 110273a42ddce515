namespace Mimerex.API.Common.Model.CustomApps;

/// <summary>
/// A custom app's answer to a pending change: Success false vetoes it, with Message as the reason.
/// </summary>
public class ObjectMoveResult
{
    public ObjectMoveResult()
    {
    }

    public ObjectMoveResult(bool success, string message)
    {
        Success = success;
        Message = message;
    }

    public bool Success { get; set; }
    public string Message { get; set; }
}

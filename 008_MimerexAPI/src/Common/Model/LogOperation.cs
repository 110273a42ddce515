namespace Mimerex.API.Common.Model;

/// <summary>
/// What happened to a logged record (rights changes).
/// </summary>
public static class LogOperation
{
    public enum Operation
    {
        Insert,
        Edit,
        Remove
    }
}

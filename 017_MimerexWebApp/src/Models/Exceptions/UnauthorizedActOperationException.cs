namespace Mimerex.WebApp.Models.Exceptions;

/// <summary>
/// The current person may not do the requested operation on the act with the given id.
/// </summary>
public class UnauthorizedActOperationException : Exception
{
    public int ActId { get; }

    public UnauthorizedActOperationException(int actId) : base(string.Format("The operation on act {0} is not allowed.", actId))
    {
        ActId = actId;
    }
}

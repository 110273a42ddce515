namespace Mimerex.WebApp.Models.Exceptions;

/// <summary>
/// The act with the given id does not exist.
/// </summary>
public class ActNotFoundException : Exception
{
    public int ActId { get; }

    public ActNotFoundException(int actId) : base(string.Format("Act {0} was not found.", actId))
    {
        ActId = actId;
    }
}

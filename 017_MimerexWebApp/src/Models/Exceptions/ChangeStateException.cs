namespace Mimerex.WebApp.Models.Exceptions;

/// <summary>
/// Thrown where an action on a ticket also needs a state change the user must confirm first; the
/// caller sends the user to the state-change window, for <see cref="StateId"/> when one is given.
/// </summary>
public class ChangeStateException : Exception
{
    public int? StateId { get; }

    public ChangeStateException()
    {
    }

    public ChangeStateException(int stateId)
    {
        StateId = stateId;
    }
}

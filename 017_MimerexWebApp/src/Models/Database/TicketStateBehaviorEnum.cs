namespace Mimerex.WebApp.Models.Database;

/// <summary>
/// TicketState.TicketStateBehaviorId values the web app compares against: 3 is the resolved
/// behaviour and 11 the closed one (as the SQL in 008 marks them), 2 the state a ticket takes when
/// it is assigned to a solver.
/// </summary>
public enum TicketStateBehaviorEnum
{
    Change = 2,
    Resolved = 3,
    Closed = 11
}

using System;

namespace Mimerex.API.SD;

/// <summary>
/// The options the ticket operations (close, remove, resolve, change solver or deadline) take.
/// </summary>
public static class Ticket
{
    [Flags]
    public enum CloseFlags
    {
        None = 0,
        IgnoreRights = 1 << 0,
        DontCallChangeState = 1 << 1,
    }

    [Flags]
    public enum RemoveFlags
    {
        None = 0,
        IgnoreRights = 1 << 0,
        DontCallChangeState = 1 << 1,
    }

    [Flags]
    public enum ResolveFlags
    {
        None = 0,
        IgnoreRights = 1 << 0,
        DontCallChangeState = 1 << 1,
        DontNotifyUser = 1 << 2,
    }

    [Flags]
    public enum ChangeSolverFlags
    {
        None = 0,
        DontSendNotification = 1 << 0,
        DontCheckFirstSolverChange = 1 << 1,
        LogAsSystemPerson = 1 << 2,
        IgnoreRequiredColumns = 1 << 3,
        DontLogAssignToMainSolver = 1 << 4,
    }

    [Flags]
    public enum ChangeDeadlineFlags
    {
        None = 0,
        DontUpdateTicket = 1 << 0,
        DontNotifyUser = 1 << 1,
    }

    /// <summary>Why a ticket's SLA changes.</summary>
    public enum ChangeSlaReason
    {
        None,
        TicketEdit,
        MoveToService,
    }
}

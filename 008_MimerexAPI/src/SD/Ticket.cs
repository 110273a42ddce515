using System;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.SD;

/// <summary>
/// The options the ticket operations (close, remove, resolve, change solver or deadline) take, and
/// static entry points: each call resolves the service that does the work through ActionInvoker and
/// returns its result.
/// </summary>
public static class Ticket
{
    public static tHdTicket GetById(int ticketId)
    {
        return ActionInvoker<ITicketService>.InvokeAction(Service => Service.GetById(ticketId));
    }

    public static tHdTicket GetByMessageTagInText(string text)
    {
        return ActionInvoker<ITicketService>.InvokeAction(Service => Service.GetByMessageTagInText(text));
    }

    public static string GetTicketNameTemplate(int sectionId)
    {
        return ActionInvoker<ITicketService>.InvokeAction(Service => Service.GetTicketNameTemplate(sectionId));
    }

    public static string GetChangeStateTemplate(int ticketId, int stateId, int localeId, bool html, HtmlTextModel requesterNotice = null, bool isAfterApproval = false, int? commentActId = null)
    {
        return ActionInvoker<ITicketService>.InvokeAction(Service => Service.GetChangeStateTemplate(ticketId, stateId, localeId, html, requesterNotice, isAfterApproval, commentActId));
    }

    public static string GetFeedbackUrl(int ticketId)
    {
        return ActionInvoker<ITicketService>.InvokeAction(Service => Service.GetFeedbackUrl(ticketId));
    }

    public static bool HasClosedAllChildTickets(int ticketId)
    {
        return ActionInvoker<ITicketService>.InvokeAction(Service => Service.HasClosedAllChildRequests(ticketId));
    }

    public static void UpdateColumnValue(int ticketId, string columnName, string newValue)
    {
        ActionInvoker<ITicketService>.InvokeAction(Service => Service.UpdateColumnValue(ticketId, columnName, newValue));
    }

    public static void UpdateFts(int ticketId)
    {
        ActionInvoker<ITicketService>.InvokeAction(Service => Service.UpdateFts(ticketId));
    }

    /// <summary>
    /// Writes one entry of the ticket's change history; columnId names the custom column changed.
    /// </summary>
    public static int NewTicketChange(int ticketId, int personId, string tableName, string columnName, object oldValue, object newValue, int? columnId = null)
    {
        return ActionInvoker<ITicketChangeService>.InvokeAction(Service => Service.NewChange(ticketId, personId, tableName, columnName, oldValue, newValue, columnId));
    }

    public static tHdTicket Create(NewTicketModel model)
    {
        return ActionInvoker<ICreateTicketService>.InvokeAction(Service => Service.Create(model));
    }

    /// <summary>
    /// Returns false when the state was not changed.
    /// </summary>
    public static bool ChangeState(int ticketId, int newStateId, int authorId, ChangeTicketStateSettingsModel settings)
    {
        return ActionInvoker<IStateChangeService>.InvokeAction(Service => Service.Change(ticketId, newStateId, authorId, settings));
    }

    /// <summary>
    /// -1 for the solver or the solver group leaves it as it is, null clears it. Returns the id of
    /// the act that records the change.
    /// </summary>
    public static int ChangeSolverOrGroup(int ticketId, int? solverID = -1, int? solverTeamID = -1, HtmlTextModel User = null, CostModel cost = null, int? personId = null, ChangeSolverFlags flags = ChangeSolverFlags.None)
    {
        return ActionInvoker<IChangeSolverService>.InvokeAction(Service => Service.Change(ticketId, solverID, solverTeamID, User, cost, personId, flags));
    }

    /// <summary>
    /// A null deadline clears it. Returns the id of the act that records the change.
    /// </summary>
    public static int ChangeDeadline(int ticketId, DateTime? deadlineDate, HtmlTextModel UserMessage = null, CostModel cost = null, ChangeDeadlineFlags flags = ChangeDeadlineFlags.None)
    {
        return ActionInvoker<IChangeDeadlineService>.InvokeAction(Service => Service.Change(ticketId, deadlineDate, UserMessage, cost, flags));
    }

    public static void ChangeSla(int ticketId, int newSlaId, CostModel cost, ChangeSlaReason reason)
    {
        ActionInvoker<IChangeSlaService>.InvokeAction(Service => Service.Change(ticketId, newSlaId, cost, reason));
    }

    /// <summary>
    /// -1 for the new solver or solver group keeps the current one, null clears it. Returns the id
    /// of the act that records the move.
    /// </summary>
    public static int MoveToSection(int ticketId, int newSectionId, HtmlTextModel message, CostModel cost = null, int? authorPersonId = null, int? newSolverId = -1, int? newSolverGroupId = -1)
    {
        return ActionInvoker<IMoveToSectionService>.InvokeAction(Service => Service.Move(ticketId, newSectionId, message, cost, authorPersonId, newSolverId, newSolverGroupId));
    }

    public static int Resolve(int ticketId, int authorPersonId, HtmlTextModel message, CostModel cost = null, DateTime? backResolved = null, ResolveFlags flags = ResolveFlags.None)
    {
        return ActionInvoker<IResolveTicketService>.InvokeAction(Service => Service.Resolve(ticketId, authorPersonId, message, cost, backResolved, flags));
    }

    public static void Remove(int ticketId, int personId, RemoveFlags flags = RemoveFlags.None)
    {
        ActionInvoker<IRemoveTicketService>.InvokeAction(Service => Service.Remove(ticketId, personId, flags));
    }

    public static void RestoreRemoved(int ticketId, int personId, RemoveFlags flags = RemoveFlags.None)
    {
        ActionInvoker<IRemoveTicketService>.InvokeAction(Service => Service.RestoreRemoved(ticketId, personId, flags));
    }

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
        /// <summary>The web app's names for DontNotifyUser.</summary>
        DoNotSendResolvedMail = DontNotifyUser,
        DontNotifyUsers = DontNotifyUser,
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
        /// <summary>The web app's name for DontCheckFirstSolverChange.</summary>
        DoNotCheckFirstPassToSolver = DontCheckFirstSolverChange,
    }

    [Flags]
    public enum ChangeDeadlineFlags
    {
        None = 0,
        DontUpdateTicket = 1 << 0,
        DontNotifyUser = 1 << 1,
        /// <summary>The REST API's name for no flag.</summary>
        Default = None,
        /// <summary>The web app's names for DontNotifyUser.</summary>
        NotNotifyAboutChange = DontNotifyUser,
        SilentChange = DontNotifyUser,
    }

    /// <summary>Why a ticket's SLA changes.</summary>
    public enum ChangeSlaReason
    {
        None,
        TicketEdit,
        MoveToService,
        /// <summary>The REST API's name for TicketEdit.</summary>
        Edit = TicketEdit,
    }
}

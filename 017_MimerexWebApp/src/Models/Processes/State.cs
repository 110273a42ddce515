/*
 * Holds a ticket-state model with a query for the states reachable from a given state, and a form
 * model for message templates. GetAllowedStates reads the end states of TicketStateRelation rows
 * that begin at the given state, leaving out that state itself and removed states, sorted by
 * Order, and returns their names and ids as two joined strings. MessageTemplateForm's constructor
 * picks a localized default message for the current person, may replace Message with it, and sets
 * event flags; its private IsResolvedState property runs its own query each time it is read.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using static Mimerex.WebApp.Infrastructure.MessageTemplateVariableHelper;
using Mimerex.WebApp.Models.Database;
using Dapper;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Mimerex.WebApp.Models.Processes;

public class State
{
    public int id { get; set; }
    public string TicketState { get; set; }
    public int Order { get; set; }
    public bool IsAllowed { get; set; }

    public static (string stateNames, string stateIds) GetAllowedStates(int processId, int ticketStateId)
    {
        var statesSql = @"
select TicketState, id
from TicketState
where id in (select EndTicketStateId from TicketStateRelation where BeginTicketStateId = @TicketStateId) and id <> @TicketStateId and Removed is null
order by [Order];";
        // Both results stay empty strings when no transition exists, so callers get ("", "")
        // rather than null.
        string stateNamesResult = "", stateIdsResult = "";

        using (var scope = ConnectionScope.Get())
        {
            var states = scope.Connection.Query<(string, string)>(statesSql, new
            {
                ProcessId = processId,
                TicketStateId = ticketStateId
            }, scope.Transaction).ToList();

            if (states.Any())
            {
                // Example: rows ("Open","4") and ("Closed","7") give "Open, Closed" and "4,7";
                // names are joined with a comma and a space, ids with a bare comma.
                stateNamesResult = string.Join(", ", states.Select(x => x.Item1));
                stateIdsResult = string.Join(",", states.Select(x => x.Item2));
            }
        }

        return (stateNamesResult, stateIdsResult);
    }
}

public class MessageTemplateForm
{
    public string Message { get; set; }
    public string DefaultMessage { get; set; }
    public bool UseDefaultMessage { get; set; }
    public int StateId { get; set; }
    public bool IsApproval { get; set; }
    private bool IsResolvedState
    {
        get
        {
            // A StateId of 0 returns at once without opening a connection.
            if (StateId == 0)
            {
                return false;
            }
            using (var scope = ConnectionScope.Get())
            {
                // QueryFirstOrDefault yields 0 when no row matches, so an unknown id makes the
                // property false.
                var behaviorId = scope.Connection.QueryFirstOrDefault<int>(
                "SELECT TicketStateBehaviorId FROM TicketState WHERE id = @StateId",
                new { StateId },
                scope.Transaction
            );
                return behaviorId == 3;
            }
        }
    }
    public MessageTemplateEventType Flags { get; set; }
    public List<NestedDropdownListItem> Variables { get; set; } = new List<NestedDropdownListItem>();

    public MessageTemplateForm(string message, int stateId, bool isDefault, bool isApproval)
    {
        Message = message;
        UseDefaultMessage = isDefault;
        IsApproval = isApproval;
        StateId = stateId;
        int textId = isApproval ? 72 : 79;
        // Needs PersonPrincipal.CurrentPerson to be set; which text id is looked up depends on
        // isApproval.
        DefaultMessage = tString.GetStringLoc(textId, PersonPrincipal.CurrentPerson.iPersonLocaleId);
        if (UseDefaultMessage)
        {
            // The message passed in is discarded when isDefault is true.
            Message = DefaultMessage;
        }
        Flags = isApproval ? MessageTemplateEventType.TicketApproval : MessageTemplateEventType.TicketDecide;
        // Reading this property queries the database, so each instance with a nonzero StateId
        // costs one lookup here.
        if (IsResolvedState)
        {
            Flags |= MessageTemplateEventType.TicketResolved;
        }
    }
}

/*
 * Loads and edits the states of one process (ticket type) in the TicketState table. The instance
 * constructor gathers the process name, the state list, the diagram and the user's list-or-diagram
 * preference. The static methods check, soft-delete and reorder states. Each database call opens
 * its own ConnectionScope, so no state is shared between methods. CanDeleteState lists the
 * approval states that DeleteState would detach.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Dapper;

namespace Mimerex.WebApp.Models.Processes;

/// <summary>
/// WorkflowModel's constructor fills only States. The three filtered sequences stay null until
/// something assigns them.
/// </summary>
public class WorkflowStatesListModel
{
    public List<WorkflowState> States { get; set; }
    public IEnumerable<WorkflowState> NormalStates { get; set; }
    public IEnumerable<WorkflowState> AfterResolvedStates { get; set; }
    public IEnumerable<WorkflowState> UnusualStates { get; set; }
}

public class WorkflowModel
{
    public int ProcessId { get; set; }

    public string ProcessName { get; set; }
    public WorkflowStatesListModel StatesList { get; set; } = new WorkflowStatesListModel();
    public bool ShowList { get; set; }

    public WorkflowDiagramModel StatesDiagram { get; set; }

    public WorkflowModel() { }

    public WorkflowModel(int id)
    {
        ProcessName = ProcessModel.GetProcessName(id);
        StatesList.States = GetStates(id);
        StatesDiagram = new WorkflowDiagramModel(id);
        ProcessId = id;
        // The admin setting decides whether the page shows the list or the diagram.
        ShowList = CurrentUserSettings.AdminProcessesListOrDiagram.Value;
    }

    /// <summary>
    /// The result is a comma-separated list of the quoted names of other live approval states whose
    /// outcome columns point at this state, for example "Review", "Sign-off". An empty string means
    /// no approval state refers to it.
    /// </summary>
    public static string CanDeleteState(int id)
    {
        string stateNames = "";
        using var scope = ConnectionScope.Get();
        const string queryString = "select '\"' + TicketState + '\"' TicketState from TicketState where @Id in (OnApprovalStateId, OnRejectedStateId, OnCanceledStateId, OnExpiredStateId) and id != @Id and IsApprovalState = 1 and Removed IS NULL;";
        var statesToChange = scope.Connection.Query<string>(queryString, new { Id = id }, scope.Transaction);
        foreach (var st in statesToChange)
        {
            stateNames = string.IsNullOrEmpty(stateNames) ? st : $"{stateNames}, {st}";
        }
        return stateNames;
    }

    /// <summary>
    /// The batch first clears outcome references to the state, then deletes its transition-form
    /// columns, sections, text blocks and relations. Finally it sets TransitToAllStates and stamps
    /// Removed, so the row stays but drops out of every query that filters on Removed is null. It
    /// runs as one batch on the scope's transaction, and the result of Query is ignored.
    /// </summary>
    public static void DeleteState(int id)
    {

        using var scope = ConnectionScope.Get();
        const string queryString = @"
update TicketState set OnApprovalStateId = null where OnApprovalStateId = @Id;
update TicketState set OnRejectedStateId = null where OnRejectedStateId = @Id;
update TicketState set OnCanceledStateId = null where OnCanceledStateId = @Id;
update TicketState set OnExpiredStateId = null where OnExpiredStateId = @Id;
delete from TicketStatusTransitionFormColumn where StatusId = @Id;
delete from TicketStatusTransitionFormSection where StatusId = @Id;
delete from TicketStatusTransitionFormTextBlock where StatusId = @Id;
delete from TicketStateRelation where BeginTicketStateId = @Id OR EndTicketStateId = @Id;
update TicketState set TransitToAllStates = 1 where id = @Id;
update TicketState set Removed = getutcdate() where id = @Id;";
        scope.Connection.Query(queryString, new { Id = id }, scope.Transaction);
    }

    /// <summary>
    /// States get consecutive orders in enumeration order, so startOrder 10 with three states gives
    /// 10, 11 and 12. Count and ElementAt re-enumerate the sequence on every pass, so it must yield
    /// the same items each time. Each update opens its own scope.
    /// </summary>
    public static void Sort(IEnumerable<WorkflowState> states, int startOrder)
    {
        if (states == null || !states.Any())
            return;

        try
        {
            for (int i = 0; i < states.Count(); i++)
            {
                int order = startOrder + i;

                using var scope = ConnectionScope.Get();
                const string queryString = "update TicketState set [Order]= @order WHERE id = @id;";
                scope.Connection.Query(queryString, new { id = states.ElementAt(i).Id, order = order }, scope.Transaction);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// HasRelatedTicketRules counts only rules whose template is not removed, and HasTickets checks
    /// tHdTicket. With no ORDER BY, rows come back in no guaranteed order.
    /// </summary>
    public static List<WorkflowState> GetStates(int id)
    {
        using var scope = ConnectionScope.Get();
        const string queryString = @"
                    select id as Id, [Order], IsApprovalState, CloseAfterSolution, SendNotificationForRequester, TicketState, TicketTypeId, PauseSla,
                        HasRelatedTicketRules = case when exists(
                                                        select top 1 1 from RelatedTicketRule RTR
                                                        join TicketTemplate TT on TT.id = RTR.TicketTemplateId and TT.RemovedDate is null
                                                        where RTR.TicketStateId = TicketState.id) 
                                                    then 1 else 0 end,
                        HasTickets = case when exists (
                            select * 
                                from tHdTicket T
                            where TicketStateId = TicketState.id)
                        then 1 else 0 end
                    from TicketState 
                    where TicketTypeId = @id and Removed is null";

        return scope.Connection.Query<WorkflowState>(queryString, new { id }, scope.Transaction).ToList();
    }

    /// <summary>
    /// The result is true when any live state's Order lies strictly between 1000 and 2000. With no
    /// such row, FirstOrDefault gives false.
    /// </summary>
    public static bool IsThereStateBetweenResolvedAndClosed(int typeId)
    {
        using var scope = ConnectionScope.Get();
        const string queryString = "select TOP 1 1 from TicketState where TicketTypeId = @id and  [Order] > @resolved and [Order] < @closed and Removed is null";
        return scope.Connection.Query<bool>(queryString, new { id = typeId, resolved = 1000, closed = 2000 }, scope.Transaction).FirstOrDefault();
    }

    /// <summary>
    /// States with an Order strictly between 1000 and 2000 are renumbered to follow the highest
    /// Order below 1000. If that highest Order is 5, two such states get 6 and 7. A null typeId
    /// does nothing.
    /// </summary>
    public static void MoveStatesBetweenResolvedAndClosed(int? typeId)
    {
        if (typeId != null)
        {
            try
            {
                List<WorkflowState> states = GetStates(typeId.Value);

                List<WorkflowState> lst = states.Where(x => x.Order > 1000 && x.Order < 2000).ToList();
                int lastResolvedOrder = states.Where(x => x.Order < 1000).Max(y => y.Order);

                for (int i = 0; i <= lastResolvedOrder + lst.Count; i++)
                {
                    int order = (lastResolvedOrder + i) + 1;

                    using var scope = ConnectionScope.Get();
                    const string queryString = "update TicketState set [Order]= @order WHERE id = @id;";
                    scope.Connection.Query(queryString, new { id = lst[i].Id, order = order }, scope.Transaction);
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// The result is true when any ticket currently in this state has approval items on its
    /// ApprovalId, and false when the query returns no row.
    /// </summary>
    public static bool IsApprovalActive(int id)
    {
        using var scope = ConnectionScope.Get();
        return scope.Connection.Query<bool>("\r\nselect top 1 1 from tHdTicket t\r\njoin TicketState ts on ts.id = t.TicketStateId\r\njoin tHdTicketApprovalItem tai ON tai.liHdTicketApprovalItemHdTicketApprovalId = t.ApprovalId\r\nwhere ts.id = @id", new { id }).FirstOrDefault();
    }
}

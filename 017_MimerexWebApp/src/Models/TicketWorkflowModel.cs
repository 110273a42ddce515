/*
 * Builds the list of workflow states shown for a ticket. GetTicketWorkflowModel runs one query
 * that returns the states, marks the current one and marks those the ticket may move to. It
 * returns them as WorkFlowTable on a new outer instance and converts the embedded images in the
 * localized instructions. When the current state's Order is above 2000, a second query records the
 * Order of the state the ticket left in its latest move from a state with Order at most 2000 to
 * one with Order of at least 4000.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Dapper;
using Dapper.Contrib.Extensions;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Models
{
    public class TicketWorkflowModel : TicketState
    {
        public bool CurrentState { get; set; }
        public bool ShowInstructions { get; set; }
        public bool WasVisited { get; set; }
        public int LastKnowNormalStateOrder { get; set; }
        public int TicketId { get; set; }
        public bool CanTransitToThisState { get; set; }
        /// <summary>
        /// Each row is itself a TicketWorkflowModel; only the outer instance returned by
        /// GetTicketWorkflowModel has WorkFlowTable, ShowInstructions and TicketId set.
        /// </summary>
        public List<TicketWorkflowModel> WorkFlowTable { get; set; }

        public TicketWorkflowModel()
        {
        }
        
        public static TicketWorkflowModel GetTicketWorkflowModel(int ticketId, bool showInstructions)
        {
            using (var scope = ConnectionScope.Get())
            {
                // States come from the ticket type of the ticket's section, plus global states
                // that have no ticket type. A global state is kept only when its behavior id is
                // above 3 and the ticket type has no state with the same behavior. A row can be
                // moved to when ftTicketStateListIncResolved lists it and it is not the current
                // state. Every row gets 0 while any item of the ticket's approval has result id 1.
                // Texts use the current person's locale, and rows are sorted by Order.
                var workflowTable = scope.Connection.Query<TicketWorkflowModel>(@"SELECT 
	CASE 
    WHEN EXISTS 
         (
            SELECT 1 
            FROM tHdTicketApprovalItem ai
            WHERE ai.liHdTicketApprovalItemHdTicketApprovalId = t.ApprovalId
                AND ai.liHdTicketApprovalItemHdTicketApprovalItemResultId = 1
         ) THEN 0
    WHEN ft.id IS NOT NULL THEN 1
    ELSE 0
    END AS CanTransitToThisState,
    States.[Order], (CASE WHEN t.TicketStateId = States.id THEN 1 ELSE 0 END) as currentState,
	vTicketStateLoc.*
FROM
(
    SELECT ts.TicketState, ts.Description, ts.SolverInstructions, ts.[Order], ts.TicketStateBehaviorId, ts.TicketTypeId, ts.id
    FROM tHdTicket t 
    JOIN tHdSection s ON s.iHdSectionId=t.liHdTicketHdSectionId 
    JOIN TicketState ts ON ts.TicketTypeId=s.TicketTypeId
    WHERE t.iHdTicketId= @iHdTicketId and ts.Removed IS NULL

    UNION

    SELECT ts.TicketState, ts.Description, ts.SolverInstructions, ts.[Order], ts.TicketStateBehaviorId, ts.TicketTypeId, ts.id
    FROM TicketState ts 
    WHERE ts.TicketTypeId IS NULL and ts.Removed IS NULL
) AS States
LEFT JOIN vTicketStateLoc ON vTicketStateLoc.id = States.id AND vTicketStateLoc.TicketStateLocaleId = @iLocaleId
LEFT JOIN tHdTicket t on t.iHdTicketId = @iHdTicketId
LEFT JOIN ftTicketStateListIncResolved(@iHdTicketId) ft on ft.id = vTicketStateLoc.id and ft.id != t.TicketStateId
WHERE States.TicketTypeId IS NOT NULL OR ((States.TicketStateBehaviorId > 3) AND (States.TicketTypeId IS NULL AND 
    NOT EXISTS( SELECT 1
        FROM tHdTicket t 
        JOIN tHdSection s ON s.iHdSectionId=t.liHdTicketHdSectionId 
        JOIN TicketState ts ON ts.TicketTypeId=s.TicketTypeId
        WHERE t.iHdTicketId= @iHdTicketId AND ts.TicketStateBehaviorId = States.TicketStateBehaviorId)))
ORDER BY States.[Order]", new { iHdTicketId = ticketId, iLocaleId = PersonPrincipal.CurrentPerson.LocaleId() }, scope.Transaction).ToList();

                var model = new TicketWorkflowModel { WorkFlowTable = workflowTable, ShowInstructions = showInstructions, TicketId = ticketId };
                ConvertCIDHtmlToDocumentGet(model.WorkFlowTable);

                if (workflowTable.Any(x => x.CurrentState && x.Order > 2000))
                {
                    // Takes the most recent TicketStateId change whose new state has Order of at
                    // least 4000 and whose old state has Order of at most 2000, and keeps the old
                    // Order. With no such change the value stays 0. Example: a move from an Order
                    // 1500 state to an Order 4100 state yields 1500.
                    model.LastKnowNormalStateOrder = scope.Connection.Query<int>(@"
select TOP 1 TSOld.[Order] from TicketChange TC 
join TicketState TSOld on TC.ValueOldInt = TSOld.id
join TicketState TSNew on TC.ValueNewInt = TSNew.id
 where ColumnId = (select iColumnId from tColumn where sColumn='TicketStateId' and sTable = 'tHdTicket') and TSNew.[Order] >= @unusual and TSOld.[Order] <= @closed and TicketId = @ticketId
 order by TC.id desc
", new { ticketId, unusual = 4000, closed = 2000 }, scope.Transaction).FirstOrDefault();
                }
                
                return model;
            }
        }

        private static void ConvertCIDHtmlToDocumentGet(List<TicketWorkflowModel> model)
        {
            foreach (var state in model)
            {
                // Rewrites each row's LocalizedInstructions in place, with -1 passed as the second
                // argument.
                state.LocalizedInstructions = AttachmentHelper.InsertIntextImageToHtml(state.LocalizedInstructions, -1);
            }
        }
    }
}

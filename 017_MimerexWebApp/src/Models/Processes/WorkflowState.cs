/*
 * Carries one workflow state of a process: its name, position, owning TicketTypeId, and flags
 * including approval, SLA pause, related rules and HasTickets.
 */
namespace Mimerex.WebApp.Models.Processes
{
    public class WorkflowState
    {
        public int Id { get; set; }
        public int Order { get; set; }
        public bool CloseAfterSolution { get; set; }
        public bool SendNotificationForRequester { get; set; }
        public bool IsApprovalState { get; set; }
        public string TicketState { get; set; }
        public int TicketTypeId { get; set; }
        public bool PauseSla { get; set; }
        public bool HasRelatedTicketRules { get; set; }
        public bool HasTickets { get; set; }
    }
}

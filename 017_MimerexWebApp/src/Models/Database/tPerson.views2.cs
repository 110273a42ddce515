namespace Mimerex.WebApp.Models.Database
{
    public partial class tPerson
    {
        /// <summary>
        /// Whether the person sees the events' no-charge costs on this ticket: the ticket's team
        /// (section and ticket solver, operator, manager, approval and solver group roles), as
        /// the ticket log list passes it to the events.
        /// </summary>
        public bool CanViewNoChargeCost(int hdTicketId)
            => HaveTicketRole(hdTicketId, null,
                TicketRoles.SectionSolver | TicketRoles.SectionOperator | TicketRoles.SectionManager
                | TicketRoles.TicketSolver | TicketRoles.TicketApprovalAuthority
                | TicketRoles.SectionExceptionalSolver | TicketRoles.TicketSolverGroupMember);
    }
}

/*
 * Static shortcuts for ticket solver-team checks; each resolves IPersonRightsService through
 * ActionInvoker and returns the service's answer.
 */
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Common;

public static partial class PersonRights
{
    public static TicketRoles SectionSolverTeamRoles()
    {
        return ActionInvoker<IPersonRightsService>.InvokeAction(service => service.SectionSolverTeamRoles());
    }

    /// <summary>
    /// Whether the person holds one of the section's solver-team roles on the ticket.
    /// </summary>
    public static bool IsTicketSolverTeamMember(int personId, int ticketId)
    {
        // Passes HaveTicketRole exactly the roles SectionSolverTeamRoles returns from the same
        // service instance, so both calls use one role set.
        return ActionInvoker<IPersonRightsService>.InvokeAction(service => service.HaveTicketRole(personId, ticketId, roles: service.SectionSolverTeamRoles()));
    }

    public static bool IsTicketRequestParticipant(int personId, int ticketId)
    {
        return ActionInvoker<IPersonRightsService>.InvokeAction(service => service.IsTicketParticipant(personId, ticketId));
    }
}

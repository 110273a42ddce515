using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Common;

public static partial class PersonRights
{
    /// <summary>
    /// Whether the person is on the solver team (manager, main solver or solver) of any section.
    /// </summary>
    public static bool IsAnySectionSolverTeamMember(int personId)
    {
        return ActionInvoker<IPersonRightsService>.InvokeAction(service => service.HaveAnySectionRole(personId, SectionRoles.Manager | SectionRoles.Operator | SectionRoles.Solver));
    }

    public static bool HaveAnySectionRole(int personId, SectionRoles roles)
    {
        return ActionInvoker<IPersonRightsService>.InvokeAction(service => service.HaveAnySectionRole(personId, roles));
    }

    /// <summary>
    /// Whether the person is on the solver team of the ticket's section or is the ticket's solver.
    /// </summary>
    public static bool HaveTicketSolverRoleOrIsTicketSolver(int personId, int ticketId)
    {
        return ActionInvoker<IPersonRightsService>.InvokeAction(service => service.HaveTicketRole(personId, ticketId, roles: service.SectionSolverTeamRoles() | TicketRoles.TicketSolver));
    }

    public static void ClearUserRightsCache(int personId)
    {
        ActionInvoker<IPersonRightsService>.InvokeAction(service => service.ClearUserRightsCache(personId));
    }
}

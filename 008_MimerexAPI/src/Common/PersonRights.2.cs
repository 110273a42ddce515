using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Common;

public static partial class PersonRights
{
    public static TicketRoles SectionSolverTeamRoles()
    {
        return ActionInvoker<IPersonRightsService>.InvokeAction(service => service.SectionSolverTeamRoles());
    }
}

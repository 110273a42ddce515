/*
 * Declares permission checks for a person. They cover global role behavior, section roles, and
 * ticket relations such as solver, requester and approval authority. They also cover reading
 * tickets, persons and nodes, and admin or removed state.
 */
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.PersonRights;

namespace Mimerex.API.Common.Repository.Interfaces
{
    public interface IPersonRightsRepository
    {
        /// <summary>
        /// Each DBFetch method returns one bool per call; SectionRoles comes from the statically
        /// imported PersonRights.
        /// </summary>
        bool HaveGlobalRoleDBFetch(int personId, RoleBehavior.BehaviorId behavior, bool includeRemovedHidden);
        bool HaveAnySectionRoleDBFetch(int personId, SectionRoles roles);
        bool HaveSectionRoleForTicketDBFetch(int personId, int ticketId, SectionRoles roles);
        bool HaveSpecificSectionRoleDBFetch(int personId, int sectionId, SectionRoles roles);
        bool IsTicketApprovalAuthority(int personId, int ticketId);
        bool IsTicketSolver(int personId, int ticketId);
        bool IsTicketSolverGroupMember(int personId, int ticketId);
        bool IsTicketRequester(int personId, int ticketId);
        bool IsRequesterOrRequesterManager(int personId, int ticketId);
        bool CanReadTicket(int personId, int ticketId);
        bool CanReadPerson(int personId, int personToReadId);
        bool IsAdmin(int personId);
        bool IsSectionOnlyReader(int personId, int sectionId);
        bool IsTicketReaderDueToSectionSla(int personId, int ticketId);
        /// <summary>
        /// The child ticket id is passed here, not a parent id.
        /// </summary>
        bool IsTicketReaderDueToParentTicket(int personId, int childTicketId);
        IEnumerable<int> GetPersonRoleBehaviorIds(int personId);
        bool IsPersonRemovedOrHiden(int personId);

        /// <summary>
        /// Async versions exist only for the ticket and node read checks;
        /// CanReadNodeAsUserOrManager also keeps a synchronous form below.
        /// </summary>
        Task<bool> CanReadTicketAsync(int personId, int ticketId, CancellationToken cancellationToken);
        Task<bool> CanReadNodeAsUserOrManagerAsync(int nodeId, int userNodeId, int personId, CancellationToken cancellationToken);

        bool CanReadNodeAsUserOrManager(int nodeId, int userNodeId, int personId);
    }
}

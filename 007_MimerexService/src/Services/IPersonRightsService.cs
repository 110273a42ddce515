/*
 * Declares three yes/no checks on a person's rights, each keyed by a person ID.
 */
namespace Mimerex.Service.Services
{
    public interface IPersonRightsService
    {
        bool IsSectionRoleMember(int personId, int sectionId, Mimerex.API.Common.PersonRights.SectionRoles role);

        /// <summary>
        /// Takes a ticket ID where the check above takes a section ID.
        /// </summary>
        bool IsSectionRoleMemberForTicket(int personId, int ticketId, Mimerex.API.Common.PersonRights.SectionRoles role);

        bool IsPersonApprovalAuthority(int personId, int ticketId);
    }
}

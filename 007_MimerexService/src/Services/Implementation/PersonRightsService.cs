/*
 * Answers permission questions about a person by delegating to the static PersonRights checks for
 * ticket approval authority and section role membership.
 */
using Mimerex.API.Common;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Services.Implementation
{
    public class PersonRightsService : ServiceBase, IPersonRightsService
    {
        public PersonRightsService(ILogger<PersonRightsService> logger) : base(logger) { }

        /// <summary>
        /// True if person is approval authority for this ticket, false otherwise.
        /// </summary>
        /// <param name="personId">Person id</param>
        /// <param name="ticketId">Ticket id</param>
        /// <returns>True/False</returns>
        public bool IsPersonApprovalAuthority(int personId, int ticketId)
        {
            // The service method name differs from the one it calls, but it delegates unchanged to
            // PersonRights.IsTicketApprovalAuthority.
            return PersonRights.IsTicketApprovalAuthority(personId, ticketId);
        }

      
        /// <summary>
        /// Membership is checked for one role in one section, identified directly by sectionId.
        /// </summary>
        public bool IsSectionRoleMember(int personId, int sectionId, PersonRights.SectionRoles role)
        {
            return PersonRights.IsSectionRoleMember(personId, sectionId, role);
        }

        /// <summary>
        /// Same role check as above, but the section is resolved from ticketId inside PersonRights.
        /// </summary>
        public bool IsSectionRoleMemberForTicket(int personId, int ticketId, PersonRights.SectionRoles role)
        {
            return PersonRights.IsSectionRoleMemberForTicket(personId, ticketId, role);
        }
    }
}

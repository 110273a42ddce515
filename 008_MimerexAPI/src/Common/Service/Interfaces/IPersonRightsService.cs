/*
 * Answers permission questions for a person id: global, section and ticket roles, the kinds of
 * ticket participation, read rights on tickets and persons, and admin status. It also clears
 * cached rights per person and cached removed state per ticket. Role checks take
 * PersonRights.GlobalRoles, SectionRoles or TicketRoles values, or a RoleBehavior.BehaviorId. The
 * includeRemovedHidden and includeRemovedTicket flags extend checks to removed entities.
 */
using Mimerex.API.Common.Model.Database;
using System.Threading;

namespace Mimerex.API.Common.Service.Interfaces;

public interface IPersonRightsService
{
    void ClearUserRightsCache(int personId);
    void ClearTicketRemovedCache(int ticketId);
    bool HaveGlobalRole(int personId, RoleBehavior.BehaviorId behavior, bool includeRemovedHidden = false);
    bool HaveGlobalRole(int personId, PersonRights.GlobalRoles roles, bool includeRemovedHidden = false);
    bool HaveAnyAssetManagementRole(int personId, bool includeRemovedHidden);
    bool IsAnySectionRoleMember(int personId, PersonRights.SectionRoles role);
    bool IsSectionRoleMember(int personId, int? sectionId, PersonRights.SectionRoles role);
    bool IsSectionRoleMemberForTicket(int personId, int ticketId, PersonRights.SectionRoles role);
    /// <summary>
    /// Every argument after personId is optional: ticketId and sectionId default to null and roles
    /// defaults to default(TicketRoles). A call can therefore narrow the check by ticket, by
    /// section or by neither.
    /// </summary>
    bool HaveTicketRole(int personId, int? ticketId = null, int? sectionId = null, PersonRights.TicketRoles roles = default, bool includeRemovedTicket = false);
    bool IsTicketApprovalAuthority(int personId, int ticketId);
    bool IsRequesterOrRequesterManager(int personId, int ticketId);
    bool IsTicketSolver(int personId, int ticketId);
    bool IsTicketSolverGroupMember(int personId, int ticketId);
    bool IsTicketRequester(int personId, int ticketId);
    bool IsTicketSubscriber(int personId, int ticketId);
    bool CanReadTicket(int personId, int ticketId);
    /// <summary>
    /// Of the read checks, only CanReadTicket has an asynchronous form.
    /// </summary>
    Task<bool> CanReadTicketAsync(int personId, int ticketId, CancellationToken cancellationToken);
    bool CanReadPerson(int personId, int personToReadId);
    bool IsAdmin(int personId);
    bool IsOnlyTicketRequesterOrTicketParticipant(int personId, int ticketId, int sectionId);
    bool IsSectionOnlyReader(int personId, int sectionId);
    bool IsTicketParticipant(int personId, int ticketId);
    bool IsTicketAnyRequesterRole(int personId, int ticketId);
    /// <summary>
    /// Takes only a ticket id and no person id, unlike the checks around it.
    /// </summary>
    bool IsTicketRequestedForDifferent(int ticketId);
    bool CanManipulateWithAdmin(int? callingPersonId);
    PersonRights.TicketRoles SectionSolverTeamRoles();
    bool HaveAnySectionRole(int personId, PersonRights.SectionRoles roles);
}

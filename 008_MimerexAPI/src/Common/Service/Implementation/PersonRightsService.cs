/*
 * Answers permission questions about a person: global roles, section roles and roles on one
 * ticket. It asks repositories for the answers and caches several of them under string keys built
 * from the ids. Global-role checks first read a cached removed-or-hidden flag for the person, then
 * a cached list of behavior ids. The flag-enum overloads test each requested flag in a fixed order
 * and stop at the first one the person holds. Ticket-role checks reject removed tickets unless
 * told not to, then test ticket-scoped roles, then section-scoped ones. ClearUserRightsCache and
 * ClearTicketRemovedCache remove keys built by the helpers here, so the key builders and the
 * removers must agree.
 */
using Mimerex.API.Common.Model.Database.RoleBehavior;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Repository;
using Mimerex.API.Utils;
using NLog;

namespace Mimerex.API.Common.Service.Implementation;

/// <summary>
/// Role questions go to the repositories held below; the answers are shared between callers only
/// through CacheUtil entries keyed by person, ticket, section and role.
/// </summary>
internal class PersonRightsService : ServiceBase, IPersonRightsService
{
    /// <summary>
    /// Answers global-role, section-role and most ticket-role questions; several of its answers are
    /// cached by the methods below rather than fetched on every call.
    /// </summary>
    private readonly IPersonRightsRepository personRightsRepository;
    /// <summary>
    /// Used for the removed-ticket check in HaveTicketRole and for IsTicketRequestedForDifferent.
    /// </summary>
    private readonly ITicketRepository ticketRepository;
    private readonly ISubscriberRepository subscriberRepository;
    private readonly ITicketParticipantRepository ticketParticipantRepository;
    private readonly IApplicationContextService applicationContextService;
    /// <summary>
    /// Only read in CanManipulateWithAdmin, through its AllowRegistration value.
    /// </summary>
    private readonly IPropertyRepository propertyRepository;

    public PersonRightsService(IPersonRightsRepository personRightsRepository,
                               ITicketRepository ticketRepository,
                               ISubscriberRepository subscriberRepository,
                               ITicketParticipantRepository ticketParticipantRepository,
                               IApplicationContextService applicationContextService,
                               IPropertyRepository propertyRepository)
    {
        this.personRightsRepository = personRightsRepository;
        this.ticketRepository = ticketRepository;
        this.subscriberRepository = subscriberRepository;
        this.ticketParticipantRepository = ticketParticipantRepository;
        this.applicationContextService = applicationContextService;
        this.propertyRepository = propertyRepository;
    }

    /// <summary>
    /// Returns true only if the person's cached list of behavior ids contains the given behavior,
    /// compared as an int. When includeRemovedHidden is false, a person the repository reports as
    /// removed or hidden gets false for every behavior, and the list is not even read.
    /// </summary>
    public bool HaveGlobalRole(int personId, BehaviorId behavior, bool includeRemovedHidden)
    {
        Log.Debug("HaveGlobalRole. PersonId: {0}, BehaviorId: {1}, IncludeRemovedHidden: {2}", personId, behavior, includeRemovedHidden);

        // The removed-or-hidden answer is cached per person under the key from
        // MakePersonRemovedHiddenCacheId, so later calls skip the repository until
        // ClearUserRightsCache removes that key.
        if (!includeRemovedHidden && CacheUtil.GetOrCreateCachedItem(MakePersonRemovedHiddenCacheId(personId), () => personRightsRepository.IsPersonRemovedOrHiden(personId)))
        {
            return false;
        }

        // The whole list of behavior ids is fetched once and cached per person, so checking many
        // behaviors for one person reuses a single repository call.
        return CacheUtil.GetOrCreateCachedItem(MakePersonRoleBehaviorIdsCacheId(personId),
                                               () => personRightsRepository.GetPersonRoleBehaviorIds(personId)).Any(item => item == (int)behavior);
    }

    /// <summary>
    /// ClearUserRightsCache removes this key, so any change to its format must also reach that
    /// method. Example: person 12 gives "PersonGlobalRolesBehaviorIds:12".
    /// </summary>
    private static string MakePersonRoleBehaviorIdsCacheId(int personId)
    {
        return $"PersonGlobalRolesBehaviorIds:{personId}";
    }

    /// <summary>
    /// Shared with ClearUserRightsCache in the same way as the behavior-id key above.
    /// </summary>
    private static string MakePersonRemovedHiddenCacheId(int personId)
    {
        return $"PersonRemovedHidden:{personId}";
    }

    /// <summary>
    /// Tests each flag set in roles, in the order written, against its matching BehaviorId. It
    /// returns true at the first one held. An empty flag set returns false. Example: Administrator
    /// | ContactReader for a person holding only ContactsReader fails the administrator test, skips
    /// the unset flags and returns true at the ContactReader test.
    /// </summary>
    public bool HaveGlobalRole(int personId, PersonRights.GlobalRoles roles, bool includeRemovedHidden)
    {
        Log.Debug("HaveGlobalRole. PersonId: {0}, GlobalRole: {1}, IncludeRemovedHidden: {2}", personId, roles, includeRemovedHidden);

        // Stays false unless a test succeeds, because every successful test returns at once.
        bool haveGlobalRole = false;

        if (roles.HasFlag(PersonRights.GlobalRoles.Administrator))
        {
            if (haveGlobalRole = HaveGlobalRole(personId, BehaviorId.Administrators, includeRemovedHidden))
            {
                return haveGlobalRole;
            }
        }

        if (roles.HasFlag(PersonRights.GlobalRoles.ContactManager))
        {
            if (haveGlobalRole = HaveGlobalRole(personId, BehaviorId.ContactsManagers, includeRemovedHidden))
            {
                return haveGlobalRole;
            }
        }

        if (roles.HasFlag(PersonRights.GlobalRoles.SoftwareManager))
        {
            if (haveGlobalRole = HaveGlobalRole(personId, BehaviorId.SoftwareManagers, includeRemovedHidden))
            {
                return haveGlobalRole;
            }
        }

        if (roles.HasFlag(PersonRights.GlobalRoles.TeamManager))
        {
            if (haveGlobalRole = HaveGlobalRole(personId, BehaviorId.TeamManagers, includeRemovedHidden))
            {
                return haveGlobalRole;
            }
        }

        if (roles.HasFlag(PersonRights.GlobalRoles.WorkTime))
        {
            if (haveGlobalRole = HaveGlobalRole(personId, BehaviorId.WorkTime, includeRemovedHidden))
            {
                return haveGlobalRole;
            }
        }

        if (roles.HasFlag(PersonRights.GlobalRoles.AssetAdministrators))
        {
            if (haveGlobalRole = HaveGlobalRole(personId, BehaviorId.AssetAdministrators, includeRemovedHidden))
            {
                return haveGlobalRole;
            }
        }

        if (roles.HasFlag(PersonRights.GlobalRoles.SoftwareLicenseManagers))
        {
            if (haveGlobalRole = HaveGlobalRole(personId, BehaviorId.SoftwareLicenseManagers, includeRemovedHidden))
            {
                return haveGlobalRole;
            }
        }

        if (roles.HasFlag(PersonRights.GlobalRoles.AssetReaders))
        {
            if (haveGlobalRole = HaveGlobalRole(personId, BehaviorId.AssetReaders, includeRemovedHidden))
            {
                return haveGlobalRole;
            }
        }

        if (roles.HasFlag(PersonRights.GlobalRoles.AssetManagers))
        {
            if (haveGlobalRole = HaveGlobalRole(personId, BehaviorId.AssetManagers, includeRemovedHidden))
            {
                return haveGlobalRole;
            }
        }

        if (roles.HasFlag(PersonRights.GlobalRoles.HWAndSWDetectionsManagers))
        {
            if (haveGlobalRole = HaveGlobalRole(personId, BehaviorId.HwAndSwDetectionsManagers, includeRemovedHidden))
            {
                return haveGlobalRole;
            }
        }

        if (roles.HasFlag(PersonRights.GlobalRoles.Accountants))
        {
            if (haveGlobalRole = HaveGlobalRole(personId, BehaviorId.Accountants, includeRemovedHidden))
            {
                return haveGlobalRole;
            }
        }

        if (roles.HasFlag(PersonRights.GlobalRoles.AssetRelationsManagers))
        {
            if (haveGlobalRole = HaveGlobalRole(personId, BehaviorId.AssetRelationsManagers, includeRemovedHidden))
            {
                return haveGlobalRole;
            }
        }

        if (roles.HasFlag(PersonRights.GlobalRoles.AssetRelationsReaders))
        {
            if (haveGlobalRole = HaveGlobalRole(personId, BehaviorId.AssetRelationsReaders, includeRemovedHidden))
            {
                return haveGlobalRole;
            }
        }

        if (roles.HasFlag(PersonRights.GlobalRoles.SectionAdmin))
        {
            if (haveGlobalRole = HaveGlobalRole(personId, BehaviorId.SectionAdmin, includeRemovedHidden))
            {
                return haveGlobalRole;
            }
        }

        if (roles.HasFlag(PersonRights.GlobalRoles.CustomApplicationsManager))
        {
            if (haveGlobalRole = HaveGlobalRole(personId, BehaviorId.CustomApplicationsManager, includeRemovedHidden))
            {
                return haveGlobalRole;
            }
        }

        if (roles.HasFlag(PersonRights.GlobalRoles.TicketRequesterAuthority))
        {
            if (haveGlobalRole = HaveGlobalRole(personId, BehaviorId.TicketRequesterAuthority, includeRemovedHidden))
            {
                return haveGlobalRole;
            }
        }

        if (roles.HasFlag(PersonRights.GlobalRoles.ContactReader))
        {
            if (haveGlobalRole = HaveGlobalRole(personId, BehaviorId.ContactsReader, includeRemovedHidden))
            {
                return haveGlobalRole;
            }
        }

        // Last flag in the chain, so its result is returned directly whether true or false.
        if (roles.HasFlag(PersonRights.GlobalRoles.SettingsManager))
        {
            haveGlobalRole = HaveGlobalRole(personId, BehaviorId.SettingsManager, includeRemovedHidden);
            return haveGlobalRole;
        }

        return haveGlobalRole;
    }

    /// <summary>
    /// True if the person holds any one of the eight asset-related global roles. The checks run in
    /// the order of the flag overload, not the order listed here.
    /// </summary>
    public bool HaveAnyAssetManagementRole(int personId, bool includeRemovedHidden)
    {
        return HaveGlobalRole(personId,
                              PersonRights.GlobalRoles.AssetAdministrators |
                              PersonRights.GlobalRoles.SoftwareLicenseManagers |
                              PersonRights.GlobalRoles.AssetReaders |
                              PersonRights.GlobalRoles.AssetManagers |
                              PersonRights.GlobalRoles.HWAndSWDetectionsManagers |
                              PersonRights.GlobalRoles.Accountants |
                              PersonRights.GlobalRoles.AssetRelationsManagers |
                              PersonRights.GlobalRoles.AssetRelationsReaders, includeRemovedHidden);
    }

    /// <summary>
    /// A null section makes IsSectionRoleMember ask whether the person has the role in any section
    /// at all.
    /// </summary>
    public bool IsAnySectionRoleMember(int personId, PersonRights.SectionRoles role)
    {
        return IsSectionRoleMember(personId, null, role);
    }

    /// <summary>
    /// A null sectionId asks the repository whether the person has the role in any section; a value
    /// asks about that section only. Either answer is cached under a key that includes the section,
    /// so "any section" and specific-section answers never share an entry.
    /// </summary>
    public bool IsSectionRoleMember(int personId, int? sectionId, PersonRights.SectionRoles role)
    {
        Log.Debug("IsSectionRoleMember. PersonId: {0}, SectionId: {1}, Role: {2}", personId, sectionId, role);

        return CacheUtil.GetOrCreateCachedItem(PersonSectionRoleCacheId(personId, sectionId, role),
            () => sectionId == null
                    ? personRightsRepository.HaveAnySectionRoleDBFetch(personId, role)
                    : personRightsRepository.HaveSpecificSectionRoleDBFetch(personId, sectionId.Value, role));
    }

    /// <summary>
    /// A null section is written as -1 and the role by its enum name. Example: person 5, no
    /// section, Manager gives "PersonSectionRolesCache_5_-1_Manager".
    /// </summary>
    private static string PersonSectionRoleCacheId(int personId, int? sectionId, PersonRights.SectionRoles role)
    {
        return $"PersonSectionRolesCache_{personId}_{sectionId ?? -1}_{role}";
    }

    /// <summary>
    /// The section that decides the answer is resolved from the ticket by the repository. The
    /// answer is cached per person, ticket and role, and a 30-second TimeSpan is passed to
    /// CacheUtil for this entry.
    /// </summary>
    public bool IsSectionRoleMemberForTicket(int personId, int ticketId, PersonRights.SectionRoles role)
    {
        Log.Debug("IsSectionRoleMemberForTicket. PersonId: {0}, TicketId: {1}, Role: {2}", personId, ticketId, role);

        return CacheUtil.GetOrCreateCachedItem($"IsSectionRoleMemberForTicket_{personId}_{ticketId}_{role}",
                                               () => personRightsRepository.HaveSectionRoleForTicketDBFetch(personId, ticketId, role), TimeSpan.FromSeconds(30));
    }

    /// <summary>
    /// Removes the cached global-role and removed-or-hidden entries for the person, plus several
    /// other per-person keys built from the same id. Section-role and ticket-role entries are not
    /// touched here.
    /// </summary>
    public void ClearUserRightsCache(int personId)
    {
        Log.Debug("ClearUserRightsCache. PersonId: {0}", personId);

        CacheUtil.RemoveItem(MakePersonRoleBehaviorIdsCacheId(personId));
        CacheUtil.RemoveItem(MakePersonRemovedHiddenCacheId(personId));

        CacheUtil.RemoveItem($"tablesDisplayMode_{personId}");
        // Removes the person's entry from a cached dictionary rather than a plain key. The
        // two-hour span is passed through to CacheUtil with the removal.
        CacheUtil.RemoveCachedDictionaryItem("InventoryOpened", personId, TimeSpan.FromHours(2));

        CacheUtil.RemoveItem($"UserCanReadAnyDocumentFolderCacheId_{personId}");
        CacheUtil.RemoveItem($"UserCanChangeAnyDocumentFolderCacheId_{personId}");
    }

    /// <summary>
    /// Tests each requested flag in a fixed order and returns true at the first one held.
    /// Ticket-scoped checks run only when ticketId has a value, and section-scoped checks only when
    /// sectionId has a value. With both null the result is false. The four section roles are tried
    /// through the ticket first and then through the section. SectionRequester and
    /// SectionExceptionalSolver are only tried against a section, and the ticket-only flags are
    /// ignored without a ticket.
    /// </summary>
    public bool HaveTicketRole(int personId, int? ticketId, int? sectionId, PersonRights.TicketRoles roles, bool includeRemovedTicket)
    {
        bool haveTicketRole = false;

        // Unless removed tickets are included, a removed ticket denies every role, including
        // section roles that a sectionId alone would grant. The removed status is cached per
        // ticket under the key from RemovedTicketCacheString, which ClearTicketRemovedCache
        // removes.
        if (ticketId.HasValue 
            && !includeRemovedTicket 
            && CacheUtil.GetOrCreateCachedItem(RemovedTicketCacheString(ticketId.Value), 
                                               () => ticketRepository.IsRemoved(ticketId.Value), 1))
        {
            return false;
        }

        if (ticketId.HasValue)
        {
            if (roles.HasFlag(PersonRights.TicketRoles.SectionManager))
            {
                if (haveTicketRole = IsSectionManagerForTicket(personId, ticketId.Value))
                {
                    return haveTicketRole;
                }
            }

            if (roles.HasFlag(PersonRights.TicketRoles.SectionOperator))
            {
                if (haveTicketRole = IsSectionMainSolverForTicket(personId, ticketId.Value))
                {
                    return haveTicketRole;
                }
            }

            if (roles.HasFlag(PersonRights.TicketRoles.SectionSolver))
            {
                if (haveTicketRole = IsSectionSolverForTicket(personId, ticketId.Value))
                {
                    return haveTicketRole;
                }
            }

            if (roles.HasFlag(PersonRights.TicketRoles.SectionReader))
            {
                if (haveTicketRole = (IsSectionReaderForTicket(personId, ticketId.Value)))
                {
                    return haveTicketRole;
                }
            }

            if (roles.HasFlag(PersonRights.TicketRoles.TicketApprovalAuthority))
            {
                if (haveTicketRole = (IsTicketApprovalAuthority(personId, ticketId.Value)))
                {
                    return haveTicketRole;
                }
            }

            if (roles.HasFlag(PersonRights.TicketRoles.TicketSolver))
            {
                if (haveTicketRole = (IsTicketSolver(personId, ticketId.Value)))
                {
                    return haveTicketRole;
                }
            }

            if (roles.HasFlag(PersonRights.TicketRoles.TicketSolverGroupMember))
            {
                if (haveTicketRole = (IsTicketSolverGroupMember(personId, ticketId.Value)))
                {
                    return haveTicketRole;
                }
            }

            if (roles.HasFlag(PersonRights.TicketRoles.TicketRequesterOrRequesterManager))
            {
                if (haveTicketRole = IsRequesterOrRequesterManager(personId, ticketId.Value))
                {
                    return haveTicketRole;
                }
            }

            if (roles.HasFlag(PersonRights.TicketRoles.TicketRequester))
            {
                if (haveTicketRole = (IsTicketRequester(personId, ticketId.Value)))
                {
                    return haveTicketRole;
                }
            }

            if (roles.HasFlag(PersonRights.TicketRoles.TicketFollower))
            {
                if (haveTicketRole = (IsTicketSubscriber(personId, ticketId.Value)))
                {
                    return haveTicketRole;
                }
            }

            if (roles.HasFlag(PersonRights.TicketRoles.TicketRequestParticipant))
            {
                if (haveTicketRole = (IsTicketParticipant(personId, ticketId.Value)))
                {
                    return haveTicketRole;
                }
            }

            // Asks the participant repository directly, so unlike the section checks above this
            // answer is not cached here.
            if (roles.HasFlag(PersonRights.TicketRoles.TicketRequestParticipantManager))
            {
                if (haveTicketRole = ticketParticipantRepository.IsTicketParticipantManager(personId, ticketId.Value))
                {
                    return haveTicketRole;
                }
            }

            if (roles.HasFlag(PersonRights.TicketRoles.TicketReaderDueToSectionSla))
            {
                if (haveTicketRole = IsTicketReaderDueToSectionSla(personId, ticketId.Value))
                {
                    return haveTicketRole;
                }
            }

            if (roles.HasFlag(PersonRights.TicketRoles.TicketReaderDueToParentTicket))
            {
                if (haveTicketRole = IsTicketReaderDueToParentTicket(personId, ticketId.Value))
                {
                    return haveTicketRole;
                }
            }
        }

        if (sectionId.HasValue)
        {
            if (roles.HasFlag(PersonRights.TicketRoles.SectionManager))
            {
                if (haveTicketRole = (IsSectionManager(personId, sectionId.Value)))
                {
                    return haveTicketRole;
                }
            }

            if (roles.HasFlag(PersonRights.TicketRoles.SectionOperator))
            {
                if (haveTicketRole = (IsSectionMainSolver(personId, sectionId.Value)))
                {
                    return haveTicketRole;
                }
            }

            if (roles.HasFlag(PersonRights.TicketRoles.SectionRequester))
            {
                if (haveTicketRole = (IsSectionRequester(personId, sectionId.Value)))
                {
                    return haveTicketRole;
                }
            }

            if (roles.HasFlag(PersonRights.TicketRoles.SectionSolver))
            {
                if (haveTicketRole = IsSectionSolver(personId, sectionId.Value))
                {
                    return haveTicketRole;
                }
            }

            if (roles.HasFlag(PersonRights.TicketRoles.SectionReader))
            {
                if (haveTicketRole = (IsSectionReader(personId, sectionId.Value)))
                {
                    return haveTicketRole;
                }
            }

            // Last check in the chain, so its result is returned whether true or false.
            if (roles.HasFlag(PersonRights.TicketRoles.SectionExceptionalSolver))
            {
                haveTicketRole  = IsSectionExceptionalSolver(personId, sectionId.Value);
                return haveTicketRole;
            }
        }

        return haveTicketRole;
    }

    /// <summary>
    /// The Operator section role is what TicketRoles.SectionOperator maps to in HaveTicketRole.
    /// </summary>
    public bool IsSectionMainSolverForTicket(int personId, int ticketId)
    {
        return IsSectionRoleMemberForTicket(personId, ticketId, PersonRights.SectionRoles.Operator);
    }

    /// <summary>
    /// Goes through the 30-second cached ticket lookup, as do the other ticket-scoped section
    /// checks below.
    /// </summary>
    public bool IsSectionManagerForTicket(int perosnId, int ticketId)
    {
        return IsSectionRoleMemberForTicket(perosnId, ticketId, PersonRights.SectionRoles.Manager);
    }

    public bool IsSectionSolverForTicket(int personId, int ticketId)
    {
        return IsSectionRoleMemberForTicket(personId, ticketId, PersonRights.SectionRoles.Solver);
    }

    public bool IsSectionReaderForTicket(int iPersonId, int ticketId)
    {
        return IsSectionRoleMemberForTicket(iPersonId, ticketId, PersonRights.SectionRoles.Reader);
    }

    /// <summary>
    /// This and the other direct repository calls below are not cached here, so each call reaches
    /// the repository.
    /// </summary>
    public bool IsTicketApprovalAuthority(int personId, int ticketId)
    {
        return personRightsRepository.IsTicketApprovalAuthority(personId, ticketId);
    }

    public bool IsTicketSolver(int personId, int ticketId)
    {
        return personRightsRepository.IsTicketSolver(personId, ticketId);
    }

    public bool IsTicketSolverGroupMember(int personId, int ticketId)
    {
        return personRightsRepository.IsTicketSolverGroupMember(personId, ticketId);
    }

    public bool IsTicketReaderDueToSectionSla(int personId, int ticketId)
    {
        return personRightsRepository.IsTicketReaderDueToSectionSla(personId, ticketId);
    }

    /// <summary>
    /// The id is the child ticket; whether reading it follows from a parent ticket is decided by
    /// the repository.
    /// </summary>
    public bool IsTicketReaderDueToParentTicket(int personId, int childTicketId)
    {
        return personRightsRepository.IsTicketReaderDueToParentTicket(personId, childTicketId);
    }

    public bool IsTicketRequester(int personId, int ticketId)
    {
        return personRightsRepository.IsTicketRequester(personId, ticketId);
    }

    public bool IsRequesterOrRequesterManager(int personId, int ticketId)
    {
        return personRightsRepository.IsRequesterOrRequesterManager(personId, ticketId);
    }

    /// <summary>
    /// Section-scoped checks pass a concrete sectionId, so they use the specific-section repository
    /// fetch and its cache entry.
    /// </summary>
    public bool IsSectionManager(int personId, int sectionId)
    {
        return IsSectionRoleMember(personId, sectionId, PersonRights.SectionRoles.Manager);
    }

    public bool IsSectionMainSolver(int personId, int sectionId)
    {
        return IsSectionRoleMember(personId, sectionId, PersonRights.SectionRoles.Operator);
    }

    public bool IsSectionRequester(int personId, int sectionId)
    {
        return IsSectionRoleMember(personId, sectionId, PersonRights.SectionRoles.Requester);
    }

    public bool IsSectionSolver(int personId, int sectionId)
    {
        return IsSectionRoleMember(personId, sectionId, PersonRights.SectionRoles.Solver);
    }

    public bool IsSectionReader(int personId, int sectionId)
    {
        return IsSectionRoleMember(personId, sectionId, PersonRights.SectionRoles.Reader);
    }

    /// <summary>
    /// Only HaveTicketRole's SectionExceptionalSolver flag reaches this check.
    /// </summary>
    public bool IsSectionExceptionalSolver(int personId, int sectionId)
    {
        return IsSectionRoleMember(personId, sectionId, PersonRights.SectionRoles.ExceptionalSolver);
    }

    public bool CanReadTicket(int personId, int ticketId)
    {
        return personRightsRepository.CanReadTicket(personId, ticketId);
    }

    /// <summary>
    /// Unlike HaveGlobalRole with Administrator, this asks the repository directly and does not
    /// read the cached behavior ids or the removed-or-hidden flag.
    /// </summary>
    public bool IsAdmin(int personId)
    {
        return personRightsRepository.IsAdmin(personId);
    }

    /// <summary>
    /// True when the person is a requester, a requester manager or a participant on the ticket and
    /// holds none of the listed solver, reader or follower roles. Passing true includes removed
    /// tickets, so the answer is computed even for a removed ticket. Because sectionId is passed,
    /// section-level roles also count against the person. Example: a requester who is also a solver
    /// in that section gets false.
    /// </summary>
    public bool IsOnlyTicketRequesterOrTicketParticipant(int personId, int ticketId, int sectionId)
    {
        return (IsRequesterOrRequesterManager(personId, ticketId) || IsTicketParticipant(personId, ticketId))
               && !HaveTicketRole(personId,
                                  ticketId,
                                  sectionId,
                                  PersonRights.TicketRoles.SectionSolver
                                  | PersonRights.TicketRoles.SectionOperator
                                  | PersonRights.TicketRoles.SectionManager
                                  | PersonRights.TicketRoles.SectionReader
                                  | PersonRights.TicketRoles.TicketSolver
                                  | PersonRights.TicketRoles.TicketFollower
                                  | PersonRights.TicketRoles.TicketSolverGroupMember, true);
    }

    public bool IsSectionOnlyReader(int personId, int sectionId)
    {
        return personRightsRepository.IsSectionOnlyReader(personId, sectionId);
    }

    public bool IsTicketSubscriber(int personId, int ticketId)
    {
        return subscriberRepository.IsTicketSubscriber(personId, ticketId);
    }

    public bool IsTicketParticipant(int personId, int ticketId)
    {
        return ticketParticipantRepository.IsTicketParticipant(personId, ticketId);
    }

    /// <summary>
    /// sectionId is null, so only ticket-scoped checks run. The listed flags cover requester or
    /// requester manager, participant, participant manager and readers through a section SLA or a
    /// parent ticket. Removed tickets are included.
    /// </summary>
    public bool IsTicketAnyRequesterRole(int personId, int ticketId)
    {
        return HaveTicketRole(personId, ticketId, null, PersonRights.TicketRoles.TicketRequesterOrRequesterManager
                                                        | PersonRights.TicketRoles.TicketRequestParticipant
                                                        | PersonRights.TicketRoles.TicketReaderDueToSectionSla
                                                        | PersonRights.TicketRoles.TicketRequestParticipantManager
                                                        | PersonRights.TicketRoles.TicketReaderDueToParentTicket, true);
    }

    public bool IsTicketRequestedForDifferent(int ticketId)
    {
        return ticketRepository.IsRequestedForDifferent(ticketId);
    }

    /// <summary>
    /// The four global roles are checked with includeRemovedHidden set to true, so a removed or
    /// hidden reader still passes through them. Anyone without these roles gets the repository's
    /// per-person answer.
    /// </summary>
    public bool CanReadPerson(int personId, int personToReadId)
    {
        if (HaveGlobalRole(personId, PersonRights.GlobalRoles.Administrator
                                     | PersonRights.GlobalRoles.ContactManager
                                     | PersonRights.GlobalRoles.SettingsManager
                                     | PersonRights.GlobalRoles.ContactReader, true))
        {
            return true;
        }
        return personRightsRepository.CanReadPerson(personId, personToReadId);
    }

    public bool CanManipulateWithAdmin(int? callingPersonId)
    {
        // The calling person id is logged through a named template property.
        Log.Trace("{CallingPersonId}", callingPersonId);

        // With no calling person and registration allowed above zero, the check passes with no
        // admin test. With no calling person and registration not allowed, only the
        // application-name check below can allow the call.
        if (!callingPersonId.HasValue && propertyRepository.AllowRegistration.Value > 0)
        {
            return true;
        }

        // A calling person passes if the repository reports them as admin. Otherwise the call
        // passes only when the current application name equals ScimAppName, whether or not a
        // calling person was given.
        return (callingPersonId.HasValue && personRightsRepository.IsAdmin(callingPersonId.Value)) || applicationContextService.GetApplicationName() == applicationContextService.ScimAppName;
    }

    /// <summary>
    /// Must use the same key helper as HaveTicketRole, or the cached removed status would not be
    /// cleared.
    /// </summary>
    public void ClearTicketRemovedCache(int ticketId)
    {
        CacheUtil.RemoveItem(RemovedTicketCacheString(ticketId));
    }

    /// <summary>
    /// Example: ticket 40 gives "TicketRemoved_Id_40".
    /// </summary>
    private string RemovedTicketCacheString(int ticketId)
    {
        return $"TicketRemoved_Id_{ticketId}";
    }

    #region For ticket translation and properties only        
    /// <summary>
    /// Returns the three section-team flags, the same three section roles that
    /// IsOnlyTicketRequesterOrTicketParticipant counts among those disqualifying a requester.
    /// </summary>
    public PersonRights.TicketRoles SectionSolverTeamRoles()
    {
        return PersonRights.TicketRoles.SectionSolver | PersonRights.TicketRoles.SectionOperator | PersonRights.TicketRoles.SectionManager;
    }
    #endregion
}

/*
 * Answers yes/no questions about what a person may do: global roles, section roles, roles on a
 * single ticket, and a few direct read and admin checks. Most answers come from
 * IPersonRightsRepository. The subscriber, participant and ticket repositories cover following,
 * participation and ticket removal. Global behaviour ids, the removed/hidden flag, section roles,
 * section roles through a ticket, and ticket removal are read through CacheUtil under string keys
 * built from the ids involved. ClearUserRightsCache and ClearTicketRemovedCache reuse the same key
 * helpers, so stale entries can be dropped. Methods that take combined flags test each requested
 * flag in a fixed order and return true at the first match.
 */
using System;
using System.Linq;
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.Model.Database.RoleBehavior;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.Utils;
using NLog;

namespace Mimerex.API.Common.Service
{
  /// <summary>
  /// Holds only dependency references set once in the constructor; every cached answer lives in
  /// CacheUtil under keys built from person, section, ticket and role values.
  /// </summary>
  internal class PersonRightsService : ServiceBase, IPersonRightsService
  {
    /// <summary>
    /// Source for most checks: global behaviour ids, the removed/hidden state, section roles,
    /// per-ticket solver, requester and approval checks, and direct read checks.
    /// </summary>
    private readonly IPersonRightsRepository personRightsRepository;
    /// <summary>
    /// Used only for whether a ticket is removed and for IsRequestedForDifferent.
    /// </summary>
    private readonly ITicketRepository ticketRepository;
    /// <summary>
    /// Answers the TicketFollower flag through IsTicketSubscriber.
    /// </summary>
    private readonly ISubscriberRepository subscriberRepository;
    /// <summary>
    /// Answers the participant and participant-manager checks; HaveTicketRole calls the manager
    /// check directly, without caching.
    /// </summary>
    private readonly ITicketParticipantRepository ticketParticipantRepository;
		/// <summary>
		/// Read only by CanManipulateWithAdmin, to compare the running application's name with
		/// ScimAppName.
		/// </summary>
		private readonly IApplicationContextService applicationContextService;
		/// <summary>
		/// Read only by CanManipulateWithAdmin, for the AllowRegistration property.
		/// </summary>
		private readonly IPropertyRepository propertyRepository;

		/// <summary>
		/// Only stores the six dependencies; no lookups happen at construction.
		/// </summary>
		public PersonRightsService(
      IPersonRightsRepository personRightsRepository,
		  ITicketRepository ticketRepository,
      ISubscriberRepository subscriberRepository,
      ITicketParticipantRepository ticketParticipantRepository,
      IApplicationContextService applicationContextService,
			IPropertyRepository propertyRepository
			)
    {
      this.personRightsRepository = personRightsRepository;
      this.ticketRepository = ticketRepository;
      this.subscriberRepository = subscriberRepository;
      this.ticketParticipantRepository = ticketParticipantRepository;
			this.applicationContextService = applicationContextService;
			this.propertyRepository = propertyRepository;
    }

    /// <summary>
    /// Checks one global behaviour for a person. Unless includeRemovedHidden is true, a person
    /// flagged removed or hidden gets false without the role lookup. The role test caches the
    /// person's whole list of behaviour ids under one key and scans it, so checking many behaviours
    /// for one person reuses that list.
    /// </summary>
    public bool HaveGlobalRole(int personId, BehaviorId behavior, bool includeRemovedHidden)
    {
      Log.Debug("HaveGlobalRole. PersonId: {0}, BehaviorId: {1}, IncludeRemovedHidden: {2}", personId, behavior, includeRemovedHidden);
      // The && short-circuits, so with includeRemovedHidden true the removed/hidden flag is never
      // loaded. The cache lifetime argument is 10 here and for the role list below.
      if (!includeRemovedHidden && CacheUtil.GetOrCreateCachedItem(
        MakePersonRemovedHiddenCacheId(personId),
        () => personRightsRepository.IsPersonRemovedOrHiden(personId),
        10))
      {
        return false;
      }
      // Example: if the cached list for person 42 is [1, 5] and behavior casts to 5, Any finds it
      // and returns true; an empty list gives false.
      return CacheUtil.GetOrCreateCachedItem(
        MakePersonRoleBehaviorIdsCacheId(personId),
        () => personRightsRepository.GetPersonRoleBehaviorIds(personId),
        10).Any(item => item == (int)behavior);
    }

    /// <summary>
    /// ClearUserRightsCache builds its key through this method too, so the format can change here
    /// in one place; person 42 gives "PersonGlobalRolesBehaviorIds:42".
    /// </summary>
    private static string MakePersonRoleBehaviorIdsCacheId(int personId)
    {
      return $"PersonGlobalRolesBehaviorIds:{personId}";
    }
    /// <summary>
    /// Also used by ClearUserRightsCache to drop the cached removed/hidden flag.
    /// </summary>
    private static string MakePersonRemovedHiddenCacheId(int personId)
    {
      return $"PersonRemovedHidden:{personId}";
    }

    /// <summary>
    /// Checks a set of global role flags and returns true if the person holds any one of them. Each
    /// flag maps to one BehaviorId and is tested in the order written. The first hit returns
    /// immediately. All calls share the same cached behaviour list, so the order changes which
    /// calls run, not the answer.
    /// </summary>
    public bool HaveGlobalRole(int personId, PersonRights.GlobalRoles roles, bool includeRemovedHidden)
    {
      Log.Debug("HaveGlobalRole. PersonId: {0}, GlobalRole: {1}, IncludeRemovedHidden: {2}", personId, roles, includeRemovedHidden);

      // Stays false unless a check succeeds; each assignment inside an if stores that check's
      // result before it is returned.
      bool result = false;

			// ADMINISTRATOR
			if (roles.HasFlag(PersonRights.GlobalRoles.Administrator))
      {
        // Example: roles = Administrator | ContactManager for a person holding only
        // ContactsManagers: this check is false, so the next block runs and returns true.
        if (result = HaveGlobalRole(personId, BehaviorId.Administrators, includeRemovedHidden)) return result;
      }
      // CONTACTMANAGER
      if (roles.HasFlag(PersonRights.GlobalRoles.ContactManager))
      {
        if (result = HaveGlobalRole(personId, BehaviorId.ContactsManagers, includeRemovedHidden)) return result;
      }
      // SOFTWAREMANAGER
      if (roles.HasFlag(PersonRights.GlobalRoles.SoftwareManager))
      {
        if (result = HaveGlobalRole(personId, BehaviorId.SoftwareManagers, includeRemovedHidden)) return result;
      }
      // TEAMMANAGER
      if (roles.HasFlag(PersonRights.GlobalRoles.TeamManager))
      {
        if (result = HaveGlobalRole(personId, BehaviorId.TeamManagers, includeRemovedHidden)) return result;
      }
      // WORKTIME
      if (roles.HasFlag(PersonRights.GlobalRoles.WorkTime))
      {
        if (result = HaveGlobalRole(personId, BehaviorId.WorkTime, includeRemovedHidden)) return result;
      }
      // ASSETADMINISTRATORS
      if (roles.HasFlag(PersonRights.GlobalRoles.AssetAdministrators))
      {
        if (result = HaveGlobalRole(personId, BehaviorId.AssetAdministrators, includeRemovedHidden)) return result;
      }
      // SOFTWARELICENSEMANAGERS
      if (roles.HasFlag(PersonRights.GlobalRoles.SoftwareLicenseManagers))
      {
        if (result = HaveGlobalRole(personId, BehaviorId.SoftwareLicenseManagers, includeRemovedHidden)) return result;
      }
      // ASSETREADERS
      if (roles.HasFlag(PersonRights.GlobalRoles.AssetReaders))
      {
        if (result = HaveGlobalRole(personId, BehaviorId.AssetReaders, includeRemovedHidden)) return result;
      }
      // ASSETMANAGER
      if (roles.HasFlag(PersonRights.GlobalRoles.AssetManagers))
      {
        if (result = HaveGlobalRole(personId, BehaviorId.AssetManagers, includeRemovedHidden)) return result;
      }
      // HWANDSWDETECTIONSMANAGERS
      if (roles.HasFlag(PersonRights.GlobalRoles.HWAndSWDetectionsManagers))
      {
        if (result = HaveGlobalRole(personId, BehaviorId.HwAndSwDetectionsManagers, includeRemovedHidden)) return result;
      }
      // ACCOUNTANTS
      if (roles.HasFlag(PersonRights.GlobalRoles.Accountants))
      {
        if (result = HaveGlobalRole(personId, BehaviorId.Accountants, includeRemovedHidden)) return result;
      }
      // ASSETRELATIONSMANAGERS
      if (roles.HasFlag(PersonRights.GlobalRoles.AssetRelationsManagers))
      {
        if (result = HaveGlobalRole(personId, BehaviorId.AssetRelationsManagers, includeRemovedHidden)) return result;
      }
      // ASSETRELATIONSREADERS
      if (roles.HasFlag(PersonRights.GlobalRoles.AssetRelationsReaders))
      {
        if (result = HaveGlobalRole(personId, BehaviorId.AssetRelationsReaders, includeRemovedHidden)) return result;
      }
      // SECTIONADMIN
      if (roles.HasFlag(PersonRights.GlobalRoles.SectionAdmin))
      {
        if (result = HaveGlobalRole(personId, BehaviorId.SectionAdmin, includeRemovedHidden)) return result;
      }
      // CUSTOMAPPLICATIONSMANAGER
      if (roles.HasFlag(PersonRights.GlobalRoles.CustomApplicationsManager))
      {
        if (result = HaveGlobalRole(personId, BehaviorId.CustomApplicationsManager, includeRemovedHidden)) return result;
      }
      // TICKETREQUESTERAUTHORITY
      if (roles.HasFlag(PersonRights.GlobalRoles.TicketRequesterAuthority))
      {
        if (result = HaveGlobalRole(personId, BehaviorId.TicketRequesterAuthority, includeRemovedHidden)) return result;
      }
      // CONTACTREADER
      if (roles.HasFlag(PersonRights.GlobalRoles.ContactReader))
      {
        if (result = HaveGlobalRole(personId, BehaviorId.ContactsReader, includeRemovedHidden)) return result;
      }
      // SETTINGSMANAGER
      if (roles.HasFlag(PersonRights.GlobalRoles.SettingsManager))
      {
        // The last flag returns its own result directly, true or false, since no checks follow.
        return result = HaveGlobalRole(personId, BehaviorId.SettingsManager, includeRemovedHidden);
      }

      // Reached only when no requested flag matched a held role, so the value is false.
      return result;
    }

    /// <summary>
    /// True if the person holds any of the eight asset-related global roles; delegates to the
    /// flag-set overload, which stops at the first one held.
    /// </summary>
    public bool HaveAnyAssetManagementRole(int personId, bool includeRemovedHidden)
    {
      Log.Trace("{PersonId} {IncludeRemovedHidden}", personId, includeRemovedHidden);
      return HaveGlobalRole(
        personId,
        PersonRights.GlobalRoles.AssetAdministrators |
        PersonRights.GlobalRoles.SoftwareLicenseManagers |
        PersonRights.GlobalRoles.AssetReaders |
        PersonRights.GlobalRoles.AssetManagers |
        PersonRights.GlobalRoles.HWAndSWDetectionsManagers |
        PersonRights.GlobalRoles.Accountants |
        PersonRights.GlobalRoles.AssetRelationsManagers |
        PersonRights.GlobalRoles.AssetRelationsReaders,
        includeRemovedHidden);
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
    /// Section-role check cached per person, section and role with a lifetime argument of 10. With
    /// a section id it asks the repository about that one section; with null it asks whether the
    /// role is held in any section.
    /// </summary>
    public bool IsSectionRoleMember(int personId, int? sectionId, PersonRights.SectionRoles role)
    {
      Log.Debug("IsSectionRoleMember. PersonId: {0}, SectionId: {1}, Role: {2}", personId, sectionId, role);
      return CacheUtil.GetOrCreateCachedItem(
        PersonSectionRoleCacheId(personId, sectionId, role),
        () =>
        {
          // The branch is chosen inside the factory lambda, and the null and non-null cases use
          // different keys (see PersonSectionRoleCacheId), so they never share a cached answer.
          if (sectionId.HasValue)
          {
            return personRightsRepository.HaveSpecificSectionRoleDBFetch(personId, sectionId.Value, role);
          }
          else
          {
            return personRightsRepository.HaveAnySectionRoleDBFetch(personId, role);
          }
        },
        10);
    }

    // ReSharper disable once InconsistentNaming
    private static string PersonSectionRoleCacheId(int personId, int? sectionId, PersonRights.SectionRoles role)
    {
      // A null section maps to -1, giving the any-section answer its own key; person 7, no
      // section, role Reader gives "PersonSectionRolesCache_7_-1_Reader".
      return $"PersonSectionRolesCache_{personId}_{(sectionId ?? -1)}_{role}";
    }

    /// <summary>
    /// Asks the repository whether the person holds the section role for this ticket. The answer is
    /// cached per person, ticket and role for 30 seconds, under a key built inline rather than by a
    /// helper.
    /// </summary>
    public bool IsSectionRoleMemberForTicket(int personId, int ticketId, PersonRights.SectionRoles role)
    {
      Log.Debug("IsSectionRoleMemberForTicket. PersonId: {0}, TicketId: {1}, Role: {2}", personId, ticketId, role);
      // No method here removes this key, so a changed role shows up here only once this entry is
      // gone.
      return CacheUtil.GetOrCreateCachedItem(
        $"IsSectionRoleMemberForTicket_{personId}_{ticketId}_{role}",
        () => personRightsRepository.HaveSectionRoleForTicketDBFetch(personId, ticketId, role),
        TimeSpan.FromSeconds(30));
    }

    /// <summary>
    /// Drops the person's cached global behaviour ids and removed/hidden flag, plus four other
    /// per-person keys, so the next checks reload them. Call it after changing the person's roles
    /// or removed/hidden state. Section-role and per-ticket entries are left in place.
    /// </summary>
    public void ClearUserRightsCache(int personId)
    {
      Log.Debug("ClearUserRightsCache. PersonId: {0}", personId);
      CacheUtil.RemoveItem(MakePersonRoleBehaviorIdsCacheId(personId));
      CacheUtil.RemoveItem(MakePersonRemovedHiddenCacheId(personId));
      CacheUtil.RemoveItem($"tablesDisplayMode_{personId}");
      // Removes only this person's entry from the dictionary cached under "InventoryOpened",
      // passing a two-hour TimeSpan with the removal.
      CacheUtil.RemoveCachedDictionaryItem<int, bool>("InventoryOpened", personId, TimeSpan.FromHours(2));
      CacheUtil.RemoveItem($"UserCanReadAnyDocumentFolderCacheId_{personId}");
      CacheUtil.RemoveItem($"UserCanChangeAnyDocumentFolderCacheId_{personId}");
    }

    /// <summary>
    /// Checks ticket-level and section-level roles together and returns true at the first role
    /// held. Ticket flags are tested only when ticketId is given, and section flags only when
    /// sectionId is given; with both null the result is false. SectionRequester and
    /// SectionExceptionalSolver are checked only in the section branch, and flags that apply only
    /// to tickets are ignored there.
    /// </summary>
    public bool HaveTicketRole(int personId, int? ticketId = null, int? sectionId = null, PersonRights.TicketRoles roles = default, bool includeRemovedTicket = false)
    {
      Log.Trace("{PersonId} {TicketId} {SectionId} {Roles} {IncludeRemovedTicket}", personId, ticketId, sectionId, roles, includeRemovedTicket);
      bool result = false;

      if (ticketId != null)
      {
        // Unless includeRemovedTicket is true, a removed ticket returns false at once, before any
        // section check, even when sectionId is set. The removal state is cached per ticket with a
        // lifetime argument of 1, and ClearTicketRemovedCache drops the same key.
        if (!includeRemovedTicket && CacheUtil.GetOrCreateCachedItem(
          RemovedTicketCacheString(ticketId.Value),
          () => ticketRepository.IsRemoved(ticketId.Value),
          1))
        {
          return false;
        }

        // The four section flags here are resolved through the ticket with
        // IsSectionRoleMemberForTicket and its 30-second cache; the remaining ticket checks query
        // repositories on every call.
        if (roles.HasFlag(PersonRights.TicketRoles.SectionManager))
        {
          if (result = IsSectionManagerForTicket(personId, ticketId.Value)) return result;
        }
        if (roles.HasFlag(PersonRights.TicketRoles.SectionOperator))
        {
          if (result = IsSectionMainSolverForTicket(personId, ticketId.Value)) return result;
        }
        if (roles.HasFlag(PersonRights.TicketRoles.SectionSolver))
        {
          if (result = IsSectionSolverForTicket(personId, ticketId.Value)) return result;
        }
        if (roles.HasFlag(PersonRights.TicketRoles.SectionReader))
        {
          if (result = IsSectionReaderForTicket(personId, ticketId.Value)) return result;
        }
        if (roles.HasFlag(PersonRights.TicketRoles.TicketApprovalAuthority))
        {
          if (result = IsTicketApprovalAuthority(personId, ticketId.Value)) return result;
        }
        if (roles.HasFlag(PersonRights.TicketRoles.TicketSolver))
        {
          if (result = IsTicketSolver(personId, ticketId.Value)) return result;
        }
        if (roles.HasFlag(PersonRights.TicketRoles.TicketSolverGroupMember))
        {
          if (result = IsTicketSolverGroupMember(personId, ticketId.Value)) return result;
        }
        if (roles.HasFlag(PersonRights.TicketRoles.TicketRequesterOrRequesterManager))
        {
          if (result = IsRequesterOrRequesterManager(personId, ticketId.Value)) return result;
        }
        if (roles.HasFlag(PersonRights.TicketRoles.TicketRequester))
        {
          if (result = IsTicketRequester(personId, ticketId.Value)) return result;
        }
        if (roles.HasFlag(PersonRights.TicketRoles.TicketFollower))
        {
          if (result = IsTicketSubscriber(personId, ticketId.Value)) return result;
        }
        if (roles.HasFlag(PersonRights.TicketRoles.TicketRequestParticipant))
        {
          if (result = IsTicketParticipant(personId, ticketId.Value)) return result;
        }
        if (roles.HasFlag(PersonRights.TicketRoles.TicketRequestParticipantManager))
        {
          // Goes straight to the participant repository, with no wrapper method, logging or
          // caching.
          if (result = ticketParticipantRepository.IsTicketParticipantManager(personId, ticketId.Value)) return result;
        }
        if (roles.HasFlag(PersonRights.TicketRoles.TicketReaderDueToSectionSla))
        {
          if (result = IsTicketReaderDueToSectionSla(personId, ticketId.Value)) return result;
        }
        if (roles.HasFlag(PersonRights.TicketRoles.TicketReaderDueToParentTicket))
        {
          if (result = IsTicketReaderDueToParentTicket(personId, ticketId.Value)) return result;
        }
      }

      // Runs only when no ticket check above returned true; these checks use the per-section cache
      // of IsSectionRoleMember.
      if (sectionId != null)
      {
        if (roles.HasFlag(PersonRights.TicketRoles.SectionManager))
        {
          if (result = IsSectionManager(personId, sectionId.Value)) return result;
        }
        if (roles.HasFlag(PersonRights.TicketRoles.SectionOperator))
        {
          if (result = IsSectionMainSolver(personId, sectionId.Value)) return result;
        }
        if (roles.HasFlag(PersonRights.TicketRoles.SectionRequester))
        {
          if (result = IsSectionRequester(personId, sectionId.Value)) return result;
        }
        if (roles.HasFlag(PersonRights.TicketRoles.SectionSolver))
        {
          if (result = IsSectionSolver(personId, sectionId.Value)) return result;
        }
        if (roles.HasFlag(PersonRights.TicketRoles.SectionReader))
        {
          if (result = IsSectionReader(personId, sectionId.Value)) return result;
        }
        if (roles.HasFlag(PersonRights.TicketRoles.SectionExceptionalSolver))
        {
          // The last section flag returns its own result, true or false.
          return result = IsSectionExceptionalSolver(personId, sectionId.Value);
        }
      }
      // False here, because every successful check returned earlier.
      return result;
    }

    /// <summary>
    /// Maps to SectionRoles.Operator, the same mapping that IsSectionMainSolver and the
    /// SectionOperator flag in HaveTicketRole use.
    /// </summary>
    public bool IsSectionMainSolverForTicket(int personId, int ticketId)
    {
      Log.Trace("{PersonId} {TicketId}", personId, ticketId);
      return IsSectionRoleMemberForTicket(personId, ticketId, PersonRights.SectionRoles.Operator);
    }

    public bool IsSectionManagerForTicket(int perosnId, int ticketId)
    {
      Log.Trace("{PerosnId} {TicketId}", perosnId, ticketId);
      return IsSectionRoleMemberForTicket(perosnId, ticketId, PersonRights.SectionRoles.Manager);
    }

    public bool IsSectionSolverForTicket(int personId, int ticketId)
    {
      Log.Trace("{PersonId} {TicketId}", personId, ticketId);
      return IsSectionRoleMemberForTicket(personId, ticketId, PersonRights.SectionRoles.Solver);
    }

    public bool IsSectionReaderForTicket(int iPersonId, int ticketId)
    {
      Log.Trace("{IPersonId} {TicketId}", iPersonId, ticketId);
      return IsSectionRoleMemberForTicket(iPersonId, ticketId, PersonRights.SectionRoles.Reader);
    }

    /// <summary>
    /// Like the other ticket checks below it, this calls the repository on each call, with no
    /// caching.
    /// </summary>
    public bool IsTicketApprovalAuthority(int personId, int ticketId)
    {
      Log.Trace("{PersonId} {TicketId}", personId, ticketId);
      return personRightsRepository.IsTicketApprovalAuthority(personId, ticketId);
    }

    public bool IsTicketSolver(int personId, int ticketId)
    {
      Log.Trace("{PersonId} {TicketId}", personId, ticketId);
      return personRightsRepository.IsTicketSolver(personId, ticketId);
    }

    public bool IsTicketSolverGroupMember(int personId, int ticketId)
    {
      Log.Trace("{PersonId} {TicketId}", personId, ticketId);
      return personRightsRepository.IsTicketSolverGroupMember(personId, ticketId);
    }

    public bool IsTicketReaderDueToSectionSla(int personId, int ticketId)
    {
      Log.Trace("{PersonId} {TicketId}", personId, ticketId);
      return personRightsRepository.IsTicketReaderDueToSectionSla(personId, ticketId);
    }

    public bool IsTicketReaderDueToParentTicket(int personId, int childTicketId)
    {
      Log.Trace("{PersonId} {ChildTicketId}", personId, childTicketId);
      return personRightsRepository.IsTicketReaderDueToParentTicket(personId, childTicketId);
    }

    public bool IsTicketRequester(int personId, int ticketId)
    {
      Log.Trace("{PersonId} {TicketId}", personId, ticketId);
      return personRightsRepository.IsTicketRequester(personId, ticketId);
    }

    public bool IsRequesterOrRequesterManager(int personId, int ticketId)
    {
      Log.Trace("{PersonId} {TicketId}", personId, ticketId);
      return personRightsRepository.IsRequesterOrRequesterManager(personId, ticketId);
    }

    public bool IsSectionManager(int personId, int sectionId)
    {
      Log.Trace("{PersonId} {SectionId}", personId, sectionId);
      return IsSectionRoleMember(personId, sectionId, PersonRights.SectionRoles.Manager);
    }

    public bool IsSectionMainSolver(int personId, int sectionId)
    {
      Log.Trace("{PersonId} {SectionId}", personId, sectionId);
      return IsSectionRoleMember(personId, sectionId, PersonRights.SectionRoles.Operator);
    }

    public bool IsSectionRequester(int personId, int sectionId)
    {
      Log.Trace("{PersonId} {SectionId}", personId, sectionId);
      return IsSectionRoleMember(personId, sectionId, PersonRights.SectionRoles.Requester);
    }

    public bool IsSectionSolver(int personId, int sectionId)
    {
      Log.Trace("{PersonId} {SectionId}", personId, sectionId);
      return IsSectionRoleMember(personId, sectionId, PersonRights.SectionRoles.Solver);
    }

    public bool IsSectionReader(int personId, int sectionId)
    {
      Log.Trace("{PersonId} {SectionId}", personId, sectionId);
      return IsSectionRoleMember(personId, sectionId, PersonRights.SectionRoles.Reader);
    }

    public bool IsSectionExceptionalSolver(int personId, int sectionId)
    {
      Log.Trace("{PersonId} {SectionId}", personId, sectionId);
      return IsSectionRoleMember(personId, sectionId, PersonRights.SectionRoles.ExceptionalSolver);
    }

    /// <summary>
    /// A single repository query, independent of HaveTicketRole and its caches.
    /// </summary>
    public bool CanReadTicket(int personId, int ticketId)
    {
      Log.Trace("{PersonId} {TicketId}", personId, ticketId);
      return personRightsRepository.CanReadTicket(personId, ticketId);
    }

    /// <summary>
    /// Async counterpart of CanReadTicket; the cancellation token is passed on to the repository.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> CanReadTicketAsync(int personId, int ticketId, System.Threading.CancellationToken cancellationToken)
    {
      Log.Trace("{PersonId} {TicketId}", personId, ticketId);
      return await personRightsRepository.CanReadTicketAsync(personId, ticketId, cancellationToken);
    }

    /// <summary>
    /// An uncached direct query, separate from the cached Administrators behaviour check in
    /// HaveGlobalRole.
    /// </summary>
    public bool IsAdmin(int personId)
    {
      Log.Trace("{PersonId}", personId);
      return personRightsRepository.IsAdmin(personId);
    }

    /// <summary>
    /// True when the person is the requester, the requester manager or a participant on the ticket
    /// and holds none of the listed roles. The role check passes includeRemovedTicket as true so a
    /// removed ticket is still evaluated. Otherwise HaveTicketRole would return false for it, and
    /// the negation would make the result true for every requester.
    /// </summary>
    public bool IsOnlyTicketRequesterOrTicketParticipant(int personId, int ticketId, int sectionId)
    {
      Log.Trace("{PersonId} {TicketId} {SectionId}", personId, ticketId, sectionId);
      // Example: a requester who is also the ticket's solver gets false because TicketSolver is
      // listed, and a requester who follows the ticket also gets false because TicketFollower is
      // listed.
      return
              (
                IsRequesterOrRequesterManager(personId, ticketId)
                || IsTicketParticipant(personId, ticketId)
                )
              &&
              !HaveTicketRole(
                personId,
                ticketId,
                sectionId,
                PersonRights.TicketRoles.SectionSolver
                | PersonRights.TicketRoles.SectionOperator
                | PersonRights.TicketRoles.SectionManager
                | PersonRights.TicketRoles.SectionReader
                | PersonRights.TicketRoles.TicketSolver
                | PersonRights.TicketRoles.TicketFollower
                | PersonRights.TicketRoles.TicketSolverGroupMember,
                true);
    }

    public bool IsSectionOnlyReader(int personId, int sectionId)
    {
      Log.Trace("{PersonId} {SectionId}", personId, sectionId);
      return personRightsRepository.IsSectionOnlyReader(personId, sectionId);
    }

    /// <summary>
    /// Backs the TicketFollower flag in HaveTicketRole.
    /// </summary>
    public bool IsTicketSubscriber(int personId, int ticketId)
    {
      Log.Trace("{PersonId} {TicketId}", personId, ticketId);
      return subscriberRepository.IsTicketSubscriber(personId, ticketId);
    }

    /// <summary>
    /// Backs the TicketRequestParticipant flag and the participant half of
    /// IsOnlyTicketRequesterOrTicketParticipant.
    /// </summary>
    public bool IsTicketParticipant(int personId, int ticketId)
    {
      Log.Trace("{PersonId} {TicketId}", personId, ticketId);
      return ticketParticipantRepository.IsTicketParticipant(personId, ticketId);
    }

    /// <summary>
    /// True for any requester-side link to the ticket, including readers through a section SLA or a
    /// parent ticket. sectionId is null, so only the ticket branch of HaveTicketRole runs, and
    /// removed tickets are still checked.
    /// </summary>
    public bool IsTicketAnyRequesterRole(int personId, int ticketId)
    {
      Log.Trace("{PersonId} {TicketId}", personId, ticketId);
      return HaveTicketRole(
        personId,
        ticketId,
        null,
        PersonRights.TicketRoles.TicketRequesterOrRequesterManager
        | PersonRights.TicketRoles.TicketRequestParticipant
        | PersonRights.TicketRoles.TicketReaderDueToSectionSla
        | PersonRights.TicketRoles.TicketRequestParticipantManager
        | PersonRights.TicketRoles.TicketReaderDueToParentTicket,
        true);
    }

    /// <summary>
    /// Depends only on the ticket, not on any person.
    /// </summary>
    public bool IsTicketRequestedForDifferent(int ticketId)
    {
      Log.Trace("{TicketId}", ticketId);
      return ticketRepository.IsRequestedForDifferent(ticketId);
    }

    /// <summary>
    /// Holders of any of the four listed global roles may read every person, and this is checked
    /// even when the caller is removed or hidden. Everyone else falls back to the repository's
    /// check for the pair.
    /// </summary>
    public bool CanReadPerson(int personId, int personToReadId)
    {
      Log.Trace("{PersonId} {PersonToReadId}", personId, personToReadId);
      if (HaveGlobalRole(
        personId,
        PersonRights.GlobalRoles.Administrator |
        PersonRights.GlobalRoles.ContactManager |
        PersonRights.GlobalRoles.SettingsManager |
        PersonRights.GlobalRoles.ContactReader
        , true))
      {
        return true;
      }

      return personRightsRepository.CanReadPerson(personId, personToReadId);
    }

    /// <summary>
    /// Allows admin-level changes in three cases: there is no calling person and registration is
    /// allowed, the caller is an admin by a direct repository query, or the running application's
    /// name equals ScimAppName.
    /// </summary>
    public bool CanManipulateWithAdmin(int? callingPersonId)
    {
      Log.Trace("{CallingPersonId}", callingPersonId);
	    // AllowRegistration is read only when there is no caller; any value above zero counts as
	    // allowed.
	    if (!callingPersonId.HasValue && propertyRepository.AllowRegistration.Value > 0)
	    {
		    return true;
	    }

			// A null caller with registration off can still pass through the application-name
			// comparison.
			return (callingPersonId.HasValue && personRightsRepository.IsAdmin(callingPersonId.Value)) || applicationContextService.GetApplicationName() == applicationContextService.ScimAppName;
    }

    /// <summary>
    /// Call after a ticket's removal state changes, so that HaveTicketRole stops using the cached
    /// flag.
    /// </summary>
    public void ClearTicketRemovedCache(int ticketId)
    {
      Log.Trace("{TicketId}", ticketId);
      CacheUtil.RemoveItem(RemovedTicketCacheString(ticketId));
    }

    /// <summary>
    /// Shared by HaveTicketRole and ClearTicketRemovedCache; ticket 15 gives "TicketRemoved_Id_15".
    /// </summary>
    private string RemovedTicketCacheString(int ticketId)
    {
      return $"TicketRemoved_Id_{ticketId}";
    }

    /// <summary>
    /// A fixed flag set for the section roles on the solving side, suited to the roles argument of
    /// HaveTicketRole.
    /// </summary>
    public PersonRights.TicketRoles SectionSolverTeamRoles()
    {
      Log.Trace("");
      return PersonRights.TicketRoles.SectionSolver | PersonRights.TicketRoles.SectionOperator | PersonRights.TicketRoles.SectionManager;
    }

    /// <summary>
    /// True if the person holds any requested section role in any section. Each flag goes through
    /// IsAnySectionRoleMember, so each answer is cached under its own key with section -1, and the
    /// first role found returns.
    /// </summary>
    public bool HaveAnySectionRole(int personId, PersonRights.SectionRoles roles)
    {
      bool result = false;

      if (roles.HasFlag(PersonRights.SectionRoles.Manager))
      {
        if (result = IsAnySectionRoleMember(personId, PersonRights.SectionRoles.Manager)) return result;
      }
      // OPERATOR
      if (roles.HasFlag(PersonRights.SectionRoles.Operator))
      {
        if (result = IsAnySectionRoleMember(personId, PersonRights.SectionRoles.Operator)) return result;
      }
      // SOLVER
      if (roles.HasFlag(PersonRights.SectionRoles.Solver))
      {
        if (result = IsAnySectionRoleMember(personId, PersonRights.SectionRoles.Solver)) return result;
      }
      // REQUESTER
      if (roles.HasFlag(PersonRights.SectionRoles.Requester))
      {
        if (result = IsAnySectionRoleMember(personId, PersonRights.SectionRoles.Requester)) return result;
      }
      // READER
      if (roles.HasFlag(PersonRights.SectionRoles.Reader))
      {
        if (result = IsAnySectionRoleMember(personId, PersonRights.SectionRoles.Reader)) return result;
      }
      // EXCEPTIONALSOLVER
      if (roles.HasFlag(PersonRights.SectionRoles.ExceptionalSolver))
      {
        // The last flag's result is returned as it is.
        return result = IsAnySectionRoleMember(personId, PersonRights.SectionRoles.ExceptionalSolver);
      }

      // False, because every match returned earlier.
      return result;
    }
  }
}

/*
 * Maps one dbo.tPerson row for Dapper.Contrib and answers the rights, license, language and time
 * questions the web app asks about a person. Row reads open a ConnectionScope and run on its
 * connection and transaction. The checks pass the person id to PersonRights or, through
 * ActionInvoker, to the person, license and object-right services, and return their answers
 * unchanged. Instance methods read only iPersonId, so a tPerson needs its id set before any check
 * is made. The static overloads take a person id, so callers without a loaded row can run the same
 * checks.
 */
using System;
using System.Linq;
using Dapper.Contrib.Extensions;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure.Data;

namespace Mimerex.WebApp.Models.Database
{
    /// <summary>
    /// The web app's person record: the tPerson columns as 008 maps them, and the rights, locale and
    /// time checks the web app asks of a person, each handed on to 008's PersonRights and person services.
    /// </summary>
    [Table("dbo.tPerson")]
    public partial class tPerson
    {
        /// <summary>The same flags as PersonRights.GlobalRoles, so the callers can combine them.</summary>
        [Flags]
        public enum GlobalRoles
        {
            /// <summary>
            /// Each member takes the underlying number of its PersonRights.GlobalRoles counterpart,
            /// so a plain cast between the two enums keeps the same bits, as HaveGlobalRoles does.
            /// Roles outside this subset, such as SettingsManager, are checked against
            /// PersonRights.GlobalRoles directly further down.
            /// </summary>
            WorkTime = PersonRights.GlobalRoles.WorkTime,
            Administrator = PersonRights.GlobalRoles.Administrator,
            SoftwareManager = PersonRights.GlobalRoles.SoftwareManager,
            AssetAdministrators = PersonRights.GlobalRoles.AssetAdministrators,
            AssetManagers = PersonRights.GlobalRoles.AssetManagers,
            HwAndSwDetectionsManagers = PersonRights.GlobalRoles.HWAndSWDetectionsManagers,
            AssetRelationsManagers = PersonRights.GlobalRoles.AssetRelationsManagers,
            AssetRelationsReaders = PersonRights.GlobalRoles.AssetRelationsReaders
        }

        /// <summary>
        /// Powers of two, so rights combine with |, for example Read | Write = 3 and Read | Write |
        /// Delete = 7.
        /// </summary>
        [Flags]
        public enum NodeRights
        {
            Read = 1,
            Write = 2,
            Delete = 4,
            Move = 8,
            Create = 16
        }

        /// <summary>The same flags as PersonRights.TicketRoles, so the callers can combine them.</summary>
        [Flags]
        public enum TicketRoles
        {
            /// <summary>
            /// Values are copied from PersonRights.TicketRoles, so a value cast to that enum keeps
            /// its meaning bit for bit.
            /// </summary>
            SectionManager = PersonRights.TicketRoles.SectionManager,
            SectionOperator = PersonRights.TicketRoles.SectionOperator,
            SectionSolver = PersonRights.TicketRoles.SectionSolver,
            SectionReader = PersonRights.TicketRoles.SectionReader,
            SectionRequester = PersonRights.TicketRoles.SectionRequester,
            SectionExceptionalSolver = PersonRights.TicketRoles.SectionExceptionalSolver,
            TicketApprovalAuthority = PersonRights.TicketRoles.TicketApprovalAuthority,
            TicketSolver = PersonRights.TicketRoles.TicketSolver,
            TicketSolverGroupMember = PersonRights.TicketRoles.TicketSolverGroupMember,
            TicketRequesterOrRequesterManager = PersonRights.TicketRoles.TicketRequesterOrRequesterManager,
            TicketRequester = PersonRights.TicketRoles.TicketRequester,
            TicketFollower = PersonRights.TicketRoles.TicketFollower,
            TicketRequestParticipant = PersonRights.TicketRoles.TicketRequestParticipant,
            TicketRequestParticipantManager = PersonRights.TicketRoles.TicketRequestParticipantManager,
            TicketReaderDueToSectionSla = PersonRights.TicketRoles.TicketReaderDueToSectionSla,
            TicketReaderDueToParentTicket = PersonRights.TicketRoles.TicketReaderDueToParentTicket,
        }

        public virtual string AadAppClientId { get; set; }

        public virtual string AadAppTenantId { get; set; }

        /// <summary>
        /// Write(false) makes Dapper.Contrib leave Account out of Insert and Update. Nothing in
        /// this class fills it.
        /// </summary>
        [Write(false)]
        public virtual Mimerex.API.Common.Model.Database.tAccount Account { get; set; }

        public virtual bool App { get; set; }

        public virtual string AzureAdObjectId { get; set; }

        public virtual int? AzureAdTenantId { get; set; }

        public virtual bool bHidden { get; set; }

        public virtual bool bPersonAccountDisabled { get; set; }

        public virtual bool bPersonGuest { get; set; }

        public virtual bool bPersonShared { get; set; }

        public virtual bool bPersonSystem { get; set; }

        public virtual int CsNodeId { get; set; }

        /// <summary>
        /// Not nullable. The user-form save sets it to DateTime.UtcNow only when it inserts a new
        /// person.
        /// </summary>
        public virtual DateTime dPersonCreated { get; set; }

        public virtual DateTime? dPersonRemoved { get; set; }

        public virtual string Email2 { get; set; }

        public virtual int intPersonId { get; set; }

        public virtual int iPersonCountryCode { get; set; }

        /// <summary>
        /// [Key] makes this the identity for Dapper.Contrib. Get and Update find the row by it, and
        /// Insert leaves it out and returns the generated value. The user-form save writes that
        /// value back to the form's iPersonId.
        /// </summary>
        [Key]
        public virtual int iPersonId { get; set; }

        public virtual int? iPersonLocaleId { get; set; }

        public virtual bool IsFromAad { get; set; }

        public virtual bool IsOutOfOffice { get; set; }

        public virtual bool IsSample { get; set; }

        public virtual int? liAccountId { get; set; }

        public virtual int? liPersonDelegatePersonId { get; set; }

        public virtual int? liPersonManagerPersonId { get; set; }

        public virtual string LoginUpnOrSan { get; set; }

        public virtual string mPersonContact { get; set; }

        public virtual string mPersonNotes { get; set; }

        public virtual DateTime? OutOfOfficeSince { get; set; }

        public virtual DateTime? OutOfOfficeUntil { get; set; }

        /// <summary>
        /// New users saved through the user form get the Custom role-behavior id here. Updates keep
        /// whatever the mapper leaves.
        /// </summary>
        public virtual int PersonBehaviorId { get; set; }

        public virtual string PersonEmail { get; set; }

        public virtual string PersonPortraitETag { get; set; }

        public virtual string PersonPortraitHash { get; set; }

        public virtual string Phone2 { get; set; }

        public virtual string RefreshToken { get; set; }

        public virtual string sAdDisplayName { get; set; }

        public virtual string SamAccountName { get; set; }

        public virtual string sFirstName { get; set; }

        public virtual string sLastName { get; set; }

        public virtual string sPerson { get; set; }

        public virtual string sPersonAdGuid { get; set; }

        public virtual string sPersonAdPath { get; set; }

        public virtual string sPersonCity { get; set; }

        public virtual string sPersonCompany { get; set; }

        public virtual string sPersonCountry { get; set; }

        public virtual string sPersonCountryAbbr { get; set; }

        public virtual string sPersonDepartment { get; set; }

        public virtual string sPersonEmail { get; set; }

        public virtual string sPersonLogin { get; set; }

        public virtual string sPersonMobile { get; set; }

        public virtual string sPersonOffice { get; set; }

        public virtual string sPersonPersonalNumber { get; set; }

        public virtual string sPersonPhone { get; set; }

        public virtual string sPersonPreferredLanguage { get; set; }

        public virtual string sPersonPswd { get; set; }

        public virtual string sPersonSID { get; set; }

        public virtual string sPersonUrgentEmail { get; set; }

        public virtual string sPersonWorkPosition { get; set; }

        public virtual string TeamsConversationId { get; set; }

        public virtual string TimeZone { get; set; }

        /// <summary>
        /// ConvertLocalDateToUtc does not read this property. It asks the person service for the
        /// zone id each time.
        /// </summary>
        public virtual string TimeZoneWithFallback { get; set; }

        /// <summary>
        /// Returns null when no row has this id.
        /// </summary>
        public static tPerson Get(int id)
        {
            // The scope supplies both the connection and the transaction. The read therefore runs
            // inside the same transaction as any work already open in that scope.
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Get<tPerson>(id, scope.Transaction);
            }
        }

        /// <summary>
        /// Makes two lookups: the guest's id from Mimerex.API.Common.Person, then a fresh row read
        /// by that id. The result is null if the table has no such row.
        /// </summary>
        public static tPerson GetGuest() => Get(GetGuestPersonId());

        /// <summary>
        /// Only the id is taken from the API's guest person object; the rest of it is dropped.
        /// </summary>
        public static int GetGuestPersonId() => global::Mimerex.API.Common.Person.GetGuest().iPersonId;

        /// <summary>
        /// Follows the same two-step path as GetGuest, but for the system person.
        /// </summary>
        public static tPerson GetSystemPerson() => Get(global::Mimerex.API.Common.Person.GetSystem().iPersonId);

        /// <summary>The LCID of the person's language, else the database's.</summary>
        public int LocaleId() => ActionInvoker<IPersonService>.InvokeAction(service => service.GetLanguage(iPersonId)).LCID;

        /// <summary>
        /// Asks PersonRights.IsAdmin directly rather than going through the Administrator flag and
        /// HaveGlobalRoles.
        /// </summary>
        public bool IsAdmin() => PersonRights.IsAdmin(iPersonId);

        /// <summary>
        /// Runs in non-strict mode with includeRemovedHidden false, so this is one PersonRights
        /// query for the single AssetAdministrators flag.
        /// </summary>
        public bool IsAMAdmin() => HaveGlobalRoles(GlobalRoles.AssetAdministrators);

        public bool IsAssetManager() => HaveGlobalRoles(GlobalRoles.AssetManagers);

        /// <summary>
        /// SettingsManager has no member in the local GlobalRoles enum, so it and the checks below
        /// use PersonRights.GlobalRoles values directly.
        /// </summary>
        public bool IsSettingsManager() => PersonRights.HaveGlobalRole(iPersonId, PersonRights.GlobalRoles.SettingsManager);

        public bool IsContactManager() => PersonRights.HaveGlobalRole(iPersonId, PersonRights.GlobalRoles.ContactManager);

        public bool IsContactsReader() => PersonRights.HaveGlobalRole(iPersonId, PersonRights.GlobalRoles.ContactReader);

        public bool IsTeamManager() => PersonRights.HaveGlobalRole(iPersonId, PersonRights.GlobalRoles.TeamManager);

        public bool IsCustomApplicationsManager() => PersonRights.HaveGlobalRole(iPersonId, PersonRights.GlobalRoles.CustomApplicationsManager);

        /// <summary>
        /// Passes a RoleBehavior.BehaviorId rather than a GlobalRoles flag, so it uses a different
        /// HaveGlobalRole overload from its neighbours.
        /// </summary>
        public bool IsKnowledgeBaseRootAdministrator() => PersonRights.HaveGlobalRole(iPersonId, RoleBehavior.BehaviorId.KnowledgeBaseRootAdministrator);

        /// <summary>
        /// Static, so callers that hold only a person id can check it without loading a tPerson
        /// row.
        /// </summary>
        public static bool IsPersonTicketRequesterAuthority(int personId) => PersonRights.HaveGlobalRole(personId, PersonRights.GlobalRoles.TicketRequesterAuthority);

        public static bool IsAnySectionManager(int personId) => PersonRights.IsAnySectionRoleMember(personId, PersonRights.SectionRoles.Manager);

        public static bool IsAnySectionOperator(int personId) => PersonRights.IsAnySectionRoleMember(personId, PersonRights.SectionRoles.Operator);

        public static bool IsAnySectionSolver(int personId) => PersonRights.IsAnySectionRoleMember(personId, PersonRights.SectionRoles.Solver);

        /// <summary>
        /// An instance member, unlike the other any-section checks beside it, so it uses this
        /// person's own id.
        /// </summary>
        public bool IsAnySectionExceptionalSolver() => PersonRights.IsAnySectionRoleMember(iPersonId, PersonRights.SectionRoles.ExceptionalSolver);

        /// <summary>
        /// sectionId is passed to PersonRights as is, null included.
        /// </summary>
        public static bool IsSectionRequester(int personId, int? sectionId) => PersonRights.IsSectionRoleMember(personId, sectionId, PersonRights.SectionRoles.Requester);

        /// <summary>
        /// The answer comes from the license service through ActionInvoker, with no local caching,
        /// so each call reaches the service again.
        /// </summary>
        public bool UserCanModifyAnyLicenses() => ActionInvoker<ILicenseService>.InvokeAction(service => service.CanUserManageAnyLicense(iPersonId));

        public bool UserCanReadAnyLicenses() => ActionInvoker<ILicenseService>.InvokeAction(service => service.UserHasRightToReadAnyLicense(iPersonId));

        /// <summary>
        /// Takes no person id: it reports a system-wide setting from the object-right service.
        /// </summary>
        public static bool UsingNodeRights() => ActionInvoker<IObjectRightService>.InvokeAction(service => service.UsingNodeRights());

        /// <summary>
        /// Ignores this person entirely. It returns the database-wide full-text-search flag.
        /// </summary>
        public bool GetCachedFTSEnabled() => global::Mimerex.API.Common.Database.GetFTSEnabled();

        public bool HaveAnyAMRole() => PersonRights.HaveAnyAssetManagementRole(iPersonId);

        /// <summary>
        /// Any one of the roles is enough; strict asks for every one of them.
        /// </summary>
        public bool HaveGlobalRoles(GlobalRoles role, bool includeRemovedHidden = false, bool strict = false) => HaveGlobalRoles(iPersonId, role, includeRemovedHidden, strict);

        /// <summary>
        /// role may hold several flags; the instance overload forwards its own iPersonId here.
        /// </summary>
        public static bool HaveGlobalRoles(int personId, GlobalRoles role, bool includeRemovedHidden = false, bool strict = false)
        {
            // Non-strict passes the whole combined value in a single PersonRights call. The any-of
            // meaning therefore depends on how HaveGlobalRole treats several bits at once.
            if (!strict)
            {
                return PersonRights.HaveGlobalRole(personId, (PersonRights.GlobalRoles)role, includeRemovedHidden);
            }
            // Lists every declared flag, keeps those set in role, and requires each one
            // separately. For example, AssetManagers | AssetAdministrators makes two PersonRights
            // calls and is true only if both are true. If role is 0, no flag matches and All over
            // the empty sequence returns true.
            return Enum.GetValues<GlobalRoles>().Where(flag => role.HasFlag(flag)).All(flag => PersonRights.HaveGlobalRole(personId, (PersonRights.GlobalRoles)flag, includeRemovedHidden));
        }

        /// <summary>
        /// Passes the person and ticket ids to PersonRights.CanReadTicket and returns its answer
        /// unchanged.
        /// </summary>
        public bool CanReadTicket(int ticketId) => PersonRights.CanReadTicket(iPersonId, ticketId);

        /// <summary>The UTC time in the person's time zone.</summary>
        public DateTime ConvertUtcDateToLocal(DateTime date) => global::Mimerex.API.Common.Person.ConvertUtcToPersonLocal(global::Mimerex.API.Common.Person.GetById(iPersonId), date);

        /// <summary>
        /// Converts the time first, then formats it with DateTime.ToString(format) under the
        /// current culture.
        /// </summary>
        public string ConvertUtcDateToLocal(DateTime date, string format) => ConvertUtcDateToLocal(date).ToString(format);

        /// <summary>
        /// A null date returns string.Empty without any conversion or service call.
        /// </summary>
        public string ConvertUtcDateToLocal(DateTime? date, string format) => date.HasValue ? ConvertUtcDateToLocal(date.Value, format) : string.Empty;

        /// <summary>A time in the person's time zone, as UTC.</summary>
        public DateTime ConvertLocalDateToUtc(DateTime date) => TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(date, DateTimeKind.Unspecified), TimeZoneInfo.FindSystemTimeZoneById(ActionInvoker<IPersonService>.InvokeAction(service => service.GetTimeZoneWithFallback(iPersonId))));
    }
}

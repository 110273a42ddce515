using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using Dapper.Contrib.Extensions;
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using ApiRoleBehavior = Mimerex.API.Common.Model.Database.RoleBehavior;

namespace Mimerex.WebApp.Models.Database
{
    /// <summary>
    /// The web app's person checks and lookups: rights hand on to 008's PersonRights and services,
    /// the rest reads the person, role, section and work-time tables.
    /// </summary>
    public partial class tPerson
    {
        /// <summary>The signed-in person, as PersonPrincipal reads it.</summary>
        private static int CurrentPersonId => DIContainerAccessor.Get<ICurrentPersonService>().GetCurrentPersonId();

        /// <summary>The section roles of a person on a section's solver team.</summary>
        private const TicketRoles SectionTeamRoles = TicketRoles.SectionManager | TicketRoles.SectionOperator | TicketRoles.SectionSolver;

        private const TicketRoles AnySectionRole = SectionTeamRoles | TicketRoles.SectionReader | TicketRoles.SectionRequester | TicketRoles.SectionExceptionalSolver;

        #region Global roles

        /// <summary>
        /// checkIsAdmin also lets an administrator pass without the role itself.
        /// </summary>
        public bool HaveGlobalRole(ApiRoleBehavior.BehaviorId behavior, bool checkIsAdmin = false) => HaveGlobalRole(iPersonId, behavior, checkIsAdmin);

        public static bool HaveGlobalRole(int personId, ApiRoleBehavior.BehaviorId behavior, bool checkIsAdmin = false)
        {
            return PersonRights.HaveGlobalRole(personId, behavior) || (checkIsAdmin && PersonRights.IsAdmin(personId));
        }

        public bool IsSectionAdmin() => PersonRights.HaveGlobalRole(iPersonId, PersonRights.GlobalRoles.SectionAdmin);

        public bool IsTicketTemplatesAdmin() => PersonRights.HaveGlobalRole(iPersonId, PersonRights.GlobalRoles.Administrator | PersonRights.GlobalRoles.SettingsManager | PersonRights.GlobalRoles.SectionAdmin);

        /// <summary>The attendance (work-time) administrators: system administrators and team managers.</summary>
        public static bool IsAttendanceAdmin() => PersonRights.HaveGlobalRole(CurrentPersonId, PersonRights.GlobalRoles.Administrator | PersonRights.GlobalRoles.TeamManager);

        /// <summary>Whether the person may edit or remove the group: administrators and settings managers.</summary>
        public bool CanManipulateWithGroups(int roleId)
        {
            if (IsAdmin())
            {
                return true;
            }
            // Only an administrator touches a group that is itself a member of the administrators.
            if (Role.IsMemberOfAnotherRole(roleId, null, (int)ApiRoleBehavior.BehaviorId.Administrators))
            {
                return false;
            }
            return IsSettingsManager();
        }

        /// <summary>Whether the person may set passwords: those who manage users, for a person that isn't from Active Directory or Entra ID.</summary>
        public bool CanSetPassword()
        {
            if (IsFromAad || !string.IsNullOrEmpty(sPersonAdGuid) || App)
            {
                return false;
            }
            return PersonRights.HaveGlobalRole(CurrentPersonId, PersonRights.GlobalRoles.Administrator | PersonRights.GlobalRoles.SettingsManager | PersonRights.GlobalRoles.ContactManager);
        }

        /// <summary>
        /// Whether the person may change any object template: the asset administrators, or who has
        /// the write right on a template object (vPersonNodeRight).
        /// </summary>
        public bool UserCanModifyAnyTemplates()
        {
            if (IsAMAdmin())
            {
                return true;
            }
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.ExecuteScalar<int?>(@"select top 1 1 from vPersonNodeRight r
                    join tblNode n on n.intNodeId = r.liNodeId
                    where r.liPersonId = @personId and n.IsTemplate = 1 and n.IsRemoved = 0 and r.bWrite = 1", new { personId = iPersonId }, scope.Transaction) == 1;
            }
        }

        /// <summary>Whether a visible data query is shared with the person or one of their groups; administrators read all.</summary>
        public bool CanReadAnyNonHiddenDataQueries()
        {
            using (var scope = ConnectionScope.Get())
            {
                return IsAdmin() || scope.Connection.ExecuteScalar<int?>(@"select top 1 1 from DataQueryPermission dqp
                    join DataQuery dq on dq.id = dqp.DataQueryId
                    where dq.Hidden = 0 and (dqp.PersonId = @personId
                        or dqp.RoleId in (select liRolePersonRoleId from tRolePerson where liRolePersonPersonId = @personId))",
                    new { personId = iPersonId }, scope.Transaction) == 1;
            }
        }

        /// <summary>The first administration page the person may open, as (action, controller); null when none.</summary>
        public KeyValuePair<string, string>? GetAdministrationRedirectAction()
        {
            if (IsAdmin() || IsSettingsManager() || IsContactManager())
            {
                return new KeyValuePair<string, string>("Index", "Users");
            }
            if (IsSectionAdmin())
            {
                return new KeyValuePair<string, string>("Index", "Sections");
            }
            if (IsAMAdmin() || UserCanModifyAnyTemplates())
            {
                return new KeyValuePair<string, string>("Index", "ObjectTemplates");
            }
            return null;
        }

        public bool HasAccessToAdministration() => GetAdministrationRedirectAction() != null;

        #endregion

        #region Section and ticket roles

        /// <summary>
        /// The person's roles towards a ticket or, with no ticket, a section. someSectionRole false
        /// leaves the section roles out and asks only the ticket's own roles; checkApplicable false
        /// also answers for a removed ticket; useCache false reads the roles stored now.
        /// </summary>
        public bool HaveTicketRole(int? hdTicketId, int? sectionId = null, TicketRoles roles = 0, bool includeRemovedTicket = false, bool someSectionRole = true, bool checkApplicable = true, bool useCache = true)
            => HaveTicketRole(iPersonId, hdTicketId, sectionId, roles, includeRemovedTicket, someSectionRole, checkApplicable, useCache);

        public static bool HaveTicketRole(int personId, int? hdTicketId, int? sectionId = null, TicketRoles roles = 0, bool includeRemovedTicket = false, bool someSectionRole = true, bool checkApplicable = true, bool useCache = true)
        {
            if (!someSectionRole)
            {
                roles &= ~AnySectionRole;
            }
            return PersonRights.HaveTicketRole(personId, hdTicketId, sectionId, (PersonRights.TicketRoles)roles, includeRemovedTicket || !checkApplicable, useCache);
        }

        /// <summary>The TicketRoles' section flags as the section roles they name.</summary>
        private static PersonRights.SectionRoles ToSectionRoles(TicketRoles roles)
        {
            PersonRights.SectionRoles result = 0;
            if (roles.HasFlag(TicketRoles.SectionManager)) result |= PersonRights.SectionRoles.Manager;
            if (roles.HasFlag(TicketRoles.SectionOperator)) result |= PersonRights.SectionRoles.Operator;
            if (roles.HasFlag(TicketRoles.SectionSolver)) result |= PersonRights.SectionRoles.Solver;
            if (roles.HasFlag(TicketRoles.SectionExceptionalSolver)) result |= PersonRights.SectionRoles.ExceptionalSolver;
            if (roles.HasFlag(TicketRoles.SectionRequester)) result |= PersonRights.SectionRoles.Requester;
            if (roles.HasFlag(TicketRoles.SectionReader)) result |= PersonRights.SectionRoles.Reader;
            return result;
        }

        /// <summary>Whether the person holds one of the given section roles in any section.</summary>
        public bool HaveAnySectionRole(TicketRoles roles) => PersonRights.HaveAnySectionRole(iPersonId, ToSectionRoles(roles));

        /// <summary>Whether the person is on the solver team of any section.</summary>
        public bool HaveAnySectionAnyRole() => PersonRights.IsAnySectionSolverTeamMember(iPersonId);

        /// <summary>Whether the person is on the solver team of the section.</summary>
        public bool HaveSectionAnyRole(int sectionId) => HaveTicketRole(null, sectionId, SectionTeamRoles);

        /// <summary>Whether the person holds one of the given roles in the section.</summary>
        public static bool HaveSectionAnyRole(TicketRoles roles, int personId, int sectionId) => HaveTicketRole(personId, null, sectionId, roles);

        /// <summary>A person who is on no section's solver team and reads no section: one who only files requests.</summary>
        public bool IsOnlyRequester() => !PersonRights.HaveAnySectionRole(iPersonId, PersonRights.SectionRoles.Manager | PersonRights.SectionRoles.Operator | PersonRights.SectionRoles.Solver | PersonRights.SectionRoles.ExceptionalSolver | PersonRights.SectionRoles.Reader);

        /// <summary>Whether the person's only roles on the ticket are the requester's side ones.</summary>
        public bool IsOnlyTicketAnyRequesterRole(int ticketId)
        {
            return PersonRights.IsTicketAnyRequesterRole(iPersonId, ticketId)
                && !HaveTicketRole(ticketId, null, SectionTeamRoles | TicketRoles.SectionExceptionalSolver | TicketRoles.SectionReader | TicketRoles.TicketSolver | TicketRoles.TicketSolverGroupMember | TicketRoles.TicketApprovalAuthority);
        }

        public bool IsTicketSubscriber(int ticketId) => HaveTicketRole(ticketId, null, TicketRoles.TicketFollower);

        public static bool IsTicketSolver(int personId, int ticketId) => PersonRights.IsTicketSolver(personId, ticketId);

        /// <summary>Whether the ticket concerns the person: its requester, participant, follower, approver, solver or solver group.</summary>
        public bool IsTicketRelevant(int ticketId) => HaveTicketRole(ticketId, null, TicketRoles.TicketRequester | TicketRoles.TicketRequestParticipant | TicketRoles.TicketFollower | TicketRoles.TicketApprovalAuthority | TicketRoles.TicketSolver | TicketRoles.TicketSolverGroupMember);

        public bool CanReadPerson(int? personId) => personId.HasValue && PersonRights.CanReadPerson(iPersonId, personId.Value);

        /// <summary>Whether the person may write to the ticket: anyone who may read it.</summary>
        public bool CanCreateAct(int ticketId) => CanReadTicket(ticketId);

        public static bool IsSectionSolver(int personId, int sectionId) => PersonRights.IsSectionRoleMember(personId, sectionId, PersonRights.SectionRoles.Solver);

        public static bool IsSectionOperator(int personId, int sectionId) => PersonRights.IsSectionRoleMember(personId, sectionId, PersonRights.SectionRoles.Operator);

        public static bool IsSectionManager(int personId, int sectionId) => PersonRights.IsSectionRoleMember(personId, sectionId, PersonRights.SectionRoles.Manager);

        public bool IsSectionRequester(int sectionId) => IsSectionRequester(iPersonId, sectionId);

        public static bool IsAnySectionRequester(int personId) => PersonRights.IsAnySectionRoleMember(personId, PersonRights.SectionRoles.Requester);

        /// <summary>Whether the section's rights let the person report requests for others (tHdSectionRights.TicketReporter).</summary>
        public bool IsSectionRequestsReporter(int sectionId) => IsSectionRequestsReporter(iPersonId, sectionId);

        public static bool IsSectionRequestsReporter(int personId, int sectionId)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.ExecuteScalar<int?>(@"select top 1 1 from tHdSectionRights hsr
                    where hsr.liHdSectionRightsHdSectionId = @sectionId and hsr.TicketReporter = 1
                    and (hsr.liHdSectionRightsPersonId = @personId
                        or hsr.liHdSectionRightsRoleId in (select liRolePersonRoleId from tRolePerson where liRolePersonPersonId = @personId))",
                    new { personId, sectionId }, scope.Transaction) == 1;
            }
        }

        /// <summary>Whether the group may be made the solver group from a template: the requester may file in the section.</summary>
        public static bool CanAssignSolverGroupFromTemplate(int requesterId, int sectionId) => IsSectionRequester(requesterId, sectionId);

        public static bool IsApprovalItemApprovalAuthority(int personId, int approvalItemId)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.ExecuteScalar<int?>(@"select top 1 1 from tHdTicketApprovalItem
                    where iHdTicketApprovalItemId = @approvalItemId
                    and (liHdTicketApprovalItemPersonId = @personId or DeputyApproverPersonId = @personId)",
                    new { personId, approvalItemId }, scope.Transaction) == 1;
            }
        }

        public static void ClearUserRightsCache(int personId) => PersonRights.ClearUserRightsCache(personId);

        #endregion

        #region Service levels

        private const string SlaRightsOfPerson = @"(sr.liSlaRightsPersonId = @personId
                    or sr.liSlaRightsRoleId in (select liRolePersonRoleId from tRolePerson where liRolePersonPersonId = @personId))";

        /// <summary>Whether the person has a service level in the section.</summary>
        public static bool HasAnySla(int personId, int sectionId)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.ExecuteScalar<int?>(@"select top 1 1 from tSlaRights sr
                    join tSla s on s.iSlaId = sr.liSlaRightsSlaId and s.dSlaRemoved is null
                    where sr.liHdSectionId = @sectionId and " + SlaRightsOfPerson, new { personId, sectionId }, scope.Transaction) == 1;
            }
        }

        /// <summary>Whether the person has a service level in the service the section hands its requests to.</summary>
        public static bool HasAnySlaForTargetService(int personId, int sectionId)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.ExecuteScalar<int?>(@"select top 1 1 from tHdSection hs
                    join tSlaRights sr on sr.liHdSectionId = hs.TargetHdSectionId
                    join tSla s on s.iSlaId = sr.liSlaRightsSlaId and s.dSlaRemoved is null
                    where hs.iHdSectionId = @sectionId and " + SlaRightsOfPerson, new { personId, sectionId }, scope.Transaction) == 1;
            }
        }

        public static bool HasSla(int personId, int sectionId, int slaId) => ActionInvoker<IPersonRepository>.InvokeAction(repository => repository.HasSlaInSection(personId, slaId, sectionId));

        /// <summary>The service the person last filed into as a solver; 0 when none.</summary>
        public static int GetLastUsedService(int personId)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.ExecuteScalar<int?>(@"select top 1 HdSectionId from OperatorServiceUsage osu
                    join tHdSection ts on osu.HdSectionId = ts.iHdSectionId
                    where osu.PersonId = @personId and ts.dHdSectionRemoved is null order by LastUsed desc",
                    new { personId }, scope.Transaction) ?? 0;
            }
        }

        #endregion

        #region Objects and knowledge

        public bool HaveNodeRights(int nodeId, NodeRights right)
        {
            ObjectRight.Right objectRight = right switch
            {
                NodeRights.Write => ObjectRight.Right.CanObjectWrite,
                NodeRights.Delete => ObjectRight.Right.CanObjectDelete,
                NodeRights.Move => ObjectRight.Right.CanObjectMove,
                NodeRights.Create => ObjectRight.Right.CanObjectCreate,
                _ => ObjectRight.Right.CanObjectRead
            };
            return ActionInvoker<IObjectRightService>.InvokeAction(service => service.HasUserObjectRight(iPersonId, nodeId, objectRight));
        }

        public bool HasRightToModifyAnyObject(IEnumerable<int> objectIds)
        {
            return objectIds.Any(objectId => HaveNodeRights(objectId, NodeRights.Write));
        }

        /// <summary>Whether a global role lets the person create objects (the roles that grant creation anywhere).</summary>
        public bool CanCreateAnyNode() => PersonRights.HaveGlobalRole(iPersonId, PersonRights.GlobalRoles.AssetAdministrators | PersonRights.GlobalRoles.AssetManagers | PersonRights.GlobalRoles.HWAndSWDetectionsManagers);

        /// <summary>Whether the person manages the other person (their manager, directly).</summary>
        public bool HaveSubordinate(int personId)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.ExecuteScalar<int?>("select top 1 1 from tPerson where iPersonId = @personId and liPersonManagerPersonId = @managerId",
                    new { personId, managerId = iPersonId }, scope.Transaction) == 1;
            }
        }

        /// <summary>Whether anyone has this person as manager.</summary>
        public bool HaveSubordinate()
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.ExecuteScalar<int?>("select top 1 1 from tPerson where liPersonManagerPersonId = @managerId and dPersonRemoved is null",
                    new { managerId = iPersonId }, scope.Transaction) == 1;
            }
        }

        public static int GetPersonIdBySubNodeId(int objectId) => ActionInvoker<IPersonService>.InvokeAction(service => service.GetIdByObjectId(objectId)) ?? 0;

        public bool CanReadKnowledge(int articleId)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.ExecuteScalar<int?>("select top 1 1 from dbo.vKnowledgeRead where ArticleId = @articleId and PersonId = @personId",
                    new { articleId, personId = iPersonId }, scope.Transaction) == 1;
            }
        }

        /// <summary>Whether the person manages the knowledge base: its root administrators, or who manages any article.</summary>
        public bool CanManageKnowledges()
        {
            if (IsKnowledgeBaseRootAdministrator())
            {
                return true;
            }
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.ExecuteScalar<int?>("select top 1 1 from dbo.ftCanManageKnowledge(@userId)", new { userId = iPersonId }, scope.Transaction) == 1;
            }
        }

        #endregion

        #region Language, time and signature

        /// <summary>The culture code of the person's own language; null when the person has none set.</summary>
        public string GetCultureInfo()
        {
            if (!iPersonLocaleId.HasValue)
            {
                return null;
            }
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.ExecuteScalar<string>("select CultureCode from tLocale where iLocaleId = @localeId", new { localeId = iPersonLocaleId }, scope.Transaction);
            }
        }

        public string Get2CharLangCode() => new CultureInfo(LocaleId()).TwoLetterISOLanguageName;

        public string GetHelpLangCode() => Get2CharLangCode();

        /// <summary>Whether a text in the given language is in another language than the person reads.</summary>
        public bool PrefersDifferentLanguage(int? localeId) => localeId.HasValue && localeId.Value != LocaleId();

        public DateTime GetLocalDateTime() => ConvertUtcDateToLocal(DateTime.UtcNow);

        /// <summary>The person's signature for the ticket's section, plain text; empty when none is defined.</summary>
        public string DefaultEmailSignature(int ticketId) => ActionInvoker<IPersonService>.InvokeAction(service => service.GetSignatureForTicket(iPersonId, ticketId)) ?? string.Empty;

        /// <summary>
        /// The person's HTML signature for the ticket's section (or, without a ticket, the section):
        /// one of the person's own wins over a general one, one for the section over one for any
        /// section; empty when none is defined.
        /// </summary>
        public string DefaultEmailSignatureHtml(int ticketId = 0, int sectionId = 0)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.ExecuteScalar<string>(@"select top 1 ES.EmailSignatureHtml
                    from EmailSignatureHdSection ESS
                        left join tEmailSignature ES on ES.iEmailSignatureId = ESS.EmailSignatureId
                        left join tHdTicket T on T.iHdTicketId = @ticketId
                    where (ES.liEmailSignaturePersonId = @personId or ES.liEmailSignaturePersonId is null)
                        and (isnull(T.liHdTicketHdSectionId, @sectionId) = ESS.HdSectionId or ESS.HdSectionId is null)
                    order by ES.liEmailSignaturePersonId desc, ESS.HdSectionId desc",
                    new { personId = iPersonId, ticketId, sectionId }, scope.Transaction) ?? string.Empty;
            }
        }

        #endregion

        #region Attendance (tWorkTime)

        private static int? OpenWorkTimeId(int personId)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.ExecuteScalar<int?>("select top 1 iWorkTimeId from tWorkTime where liPersonId = @personId and dStop is null order by dStart desc",
                    new { personId }, scope.Transaction);
            }
        }

        public static bool IsWorking(int personId) => OpenWorkTimeId(personId).HasValue;

        public bool IsWorking() => IsWorking(iPersonId);

        /// <summary>The open work-time interval's id; 0 when the person isn't working.</summary>
        public static int WorkingIntervalId(int personId) => OpenWorkTimeId(personId) ?? 0;

        /// <summary>When the person's open work-time interval started (UTC); null when not working.</summary>
        public DateTime? AttendanceStarted(int personId)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.ExecuteScalar<DateTime?>("select top 1 dStart from tWorkTime where liPersonId = @personId and dStop is null order by dStart desc",
                    new { personId }, scope.Transaction);
            }
        }

        /// <summary>Whether the open interval started on an earlier day than today, in the person's time.</summary>
        public bool IsWorkingOverMignight()
        {
            DateTime? started = AttendanceStarted(iPersonId);
            return started.HasValue && ConvertUtcDateToLocal(started.Value).Date < GetLocalDateTime().Date;
        }

        /// <summary>Whether the current person records work time (holds the work-time role).</summary>
        public static bool HasWorkingHoursSet() => PersonRights.HaveGlobalRole(CurrentPersonId, PersonRights.GlobalRoles.WorkTime);

        public static void AttendanceTurnOn(int personId)
        {
            if (IsWorking(personId))
            {
                return;
            }
            using (var scope = ConnectionScope.Get())
            {
                DateTime now = DateTime.UtcNow;
                scope.Connection.Insert(new global::Mimerex.API.Common.Model.Database.tWorkTime
                {
                    liPersonId = personId,
                    dStart = now,
                    dCreated = now,
                    dModified = now,
                    liCreatedPersonId = CurrentPersonId,
                    liModifiedPersonId = CurrentPersonId
                }, scope.Transaction);
            }
        }

        public void AttendanceTurnOff() => AttendanceTurnOff(iPersonId, null);

        /// <summary>Closes the open interval at the given time in the person's own time zone, or now.</summary>
        public static void AttendanceTurnOff(int personId, DateTime? localTime)
        {
            int? workTimeId = OpenWorkTimeId(personId);
            if (!workTimeId.HasValue)
            {
                return;
            }
            DateTime now = DateTime.UtcNow;
            DateTime stop = localTime.HasValue ? Get(personId).ConvertLocalDateToUtc(localTime.Value) : now;
            using (var scope = ConnectionScope.Get())
            {
                scope.Connection.Execute(@"update tWorkTime set dStop = @stop, dStopped = @now, liStoppedPersonId = @currentPersonId,
                    dModified = @now, liModifiedPersonId = @currentPersonId where iWorkTimeId = @workTimeId",
                    new { stop, now, currentPersonId = CurrentPersonId, workTimeId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Hours worked (tWorkTime, open intervals up to now) between the two times less the hours
        /// reported in the person's acts (work and travel), leaving out one act.
        /// </summary>
        public double NonReportedTimeHours(int ignoreActId, DateTime dateFrom, DateTime dateTo)
        {
            using (var scope = ConnectionScope.Get())
            {
                double worked = scope.Connection.ExecuteScalar<double?>(@"select sum(datediff(second,
                        case when dStart < @dateFrom then @dateFrom else dStart end,
                        case when isnull(dStop, getutcdate()) > @dateTo then @dateTo else isnull(dStop, getutcdate()) end)) / 3600.0
                    from tWorkTime where liPersonId = @personId and dStart < @dateTo and isnull(dStop, getutcdate()) > @dateFrom",
                    new { personId = iPersonId, dateFrom, dateTo }, scope.Transaction) ?? 0;
                double reported = scope.Connection.ExecuteScalar<double?>(@"select sum(isnull(nActWorkHours, 0) + isnull(nActTravelHours, 0))
                    from tAct where liActFromPersonId = @personId and dAct >= @dateFrom and dAct < @dateTo and dActRemoved is null and iActId <> @ignoreActId",
                    new { personId = iPersonId, dateFrom, dateTo, ignoreActId }, scope.Transaction) ?? 0;
                return worked - reported;
            }
        }

        #endregion

        #region Settings backup

        public static bool HaveSettingsBackup(int personId)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.ExecuteScalar<int?>("select top 1 1 from ProfileValue where PersonId = @personId and [Backup] = 1", new { personId }, scope.Transaction) == 1;
            }
        }

        #endregion
        #region Lookups and suggestions

        /// <summary>
        /// The columns a person suggestion carries: the ids, the two display lines, the e-mails (also
        /// under their table names), the portrait, the Entra ID identity and, for solvers, the open
        /// and overdue tickets they solve.
        /// </summary>
        private const string SuggestColumns = @"select p.iPersonId as PersonId, p.iPersonId, p.iPersonId as Id,
                p.sPerson, p.sPerson as DisplayLine1,
                coalesce(nullif(p.sPersonWorkPosition, ''), nullif(p.sPersonDepartment, ''), a.sAccount) as DisplayLine2,
                coalesce(nullif(p.sPersonWorkPosition, ''), nullif(p.sPersonDepartment, ''), a.sAccount) as DisplayLine2Base,
                a.sAccount, p.sPersonEmail, p.sPersonEmail as PersonEmail, p.Email2, p.Email2 as PersonEmail2,
                p.PersonPortraitHash, p.AzureAdObjectId, p.AzureAdTenantId, convert(bit, 1) as IsPerson,
                (select count(*) from tHdTicket t where t.liHdTicketSolverPersonId = p.iPersonId and t.dHdTicketResolved is null and t.dHdTicketRemoved is null) as AssignedTickets,
                (select count(*) from tHdTicket t where t.liHdTicketSolverPersonId = p.iPersonId and t.dHdTicketResolved is null and t.dHdTicketRemoved is null and t.dHdTicketDeadline < getutcdate()) as DelayedTickets
            from tPerson p
                left join tAccount a on a.iAccountId = p.liAccountId
            where p.dPersonRemoved is null and p.bPersonSystem = 0 and p.bPersonGuest = 0 and p.bPersonAccountDisabled = 0";

        /// <summary>The text filter on name, login and e-mails; an empty pattern matches everyone.</summary>
        private const string PatternFilter = @" and (@pattern = '' or p.sPerson like '%' + @pattern + '%' collate Latin1_General_CI_AI
                or p.sPersonLogin like '%' + @pattern + '%' or p.sPersonEmail like '%' + @pattern + '%' or p.Email2 like '%' + @pattern + '%')";

        private const string SolverTeamOfSection = @" and p.iPersonId in (
                select PersonId from HdSectionSolver where HdSectionId = @sectionId
                union select PersonId from vHdSectionOperator where HdSectionId = @sectionId
                union select PersonId from HdSectionManager where HdSectionId = @sectionId)";

        /// <summary>Only the section's solvers who solve for the requester's groups (or for everyone).</summary>
        private const string SolversOfSectionForRequester = @" and p.iPersonId in (
                select PersonId from HdSectionSolver where HdSectionId = @sectionId
                    and (RequesterRoleId is null or RequesterRoleId in (select liRolePersonRoleId from tRolePerson where liRolePersonPersonId = @requesterId))
                union select PersonId from vHdSectionOperator where HdSectionId = @sectionId)";

        private const string ExceptionalSolversOfSection = @" and p.iPersonId in (select PersonId from vHdSectionExceptionalSolver where SectionId = @sectionId)";

        /// <summary>The persons on the solver team of every ticket's section (each ticket counts).</summary>
        private const string SolverTeamOfEveryTicket = @" and p.iPersonId in (
                select s.PersonId from tHdTicket t
                    join (select PersonId, HdSectionId from HdSectionSolver
                        union select PersonId, HdSectionId from vHdSectionOperator
                        union select PersonId, HdSectionId from HdSectionManager) s on s.HdSectionId = t.liHdTicketHdSectionId
                where t.iHdTicketId in @ticketIds
                group by s.PersonId having count(distinct t.iHdTicketId) = @ticketCount)";

        private const string ExceptionalSolversOfEveryTicket = @" and p.iPersonId in (
                select es.PersonId from tHdTicket t
                    join vHdSectionExceptionalSolver es on es.SectionId = t.liHdTicketHdSectionId
                where t.iHdTicketId in @ticketIds
                group by es.PersonId having count(distinct t.iHdTicketId) = @ticketCount)";

        private const string SuggestOrder = " order by p.sPerson";

        private static IEnumerable<dynamic> QuerySuggestions(string filter, object parameters)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query(SuggestColumns + filter + SuggestOrder, parameters, scope.Transaction).ToList();
            }
        }

        private static async Task<IEnumerable<dynamic>> QuerySuggestionsAsync(string filter, object parameters, CancellationToken cancellationToken)
        {
            using (var scope = ConnectionScope.Get())
            {
                return (await scope.Connection.QueryAsync(new CommandDefinition(SuggestColumns + filter + SuggestOrder, parameters, scope.Transaction, cancellationToken: cancellationToken))).ToList();
            }
        }

        private static List<int> ParseIds(string ids) => (ids ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(int.Parse).Distinct().ToList();

        /// <summary>
        /// Persons by name or e-mail: of one organization when accountId is given, with hidden ones
        /// when includeHidden; rightLimitation keeps only whom the current person may read (the
        /// given personId stays).
        /// </summary>
        public static async Task<IEnumerable<dynamic>> SuggestAsync(string pattern, int? accountId = null, bool includeHidden = false, int? personId = null, CancellationToken cancellationToken = default, bool rightLimitation = false)
        {
            string filter = PatternFilter + (accountId.HasValue ? " and p.liAccountId = @accountId" : "") + (includeHidden ? "" : " and p.bHidden = 0");
            var persons = await QuerySuggestionsAsync(filter, new { pattern = pattern ?? string.Empty, accountId }, cancellationToken);
            if (!rightLimitation)
            {
                return persons;
            }
            int currentPersonId = CurrentPersonId;
            return persons.Where(p => p.PersonId == personId || p.PersonId == currentPersonId || PersonRights.CanReadPerson(currentPersonId, (int)p.PersonId)).ToList();
        }

        /// <summary>The requesters the current person may file for, by name or e-mail.</summary>
        public static Task<IEnumerable<dynamic>> SuggestApplicantAsync(string pattern, int personId, CancellationToken cancellationToken)
            => SuggestAsync(pattern, null, false, personId, cancellationToken, true);

        private const string SlaInSectionFilter = @" and p.bHidden = 0 and exists (select 1 from tSlaRights sr
                    join tSla s on s.iSlaId = sr.liSlaRightsSlaId and s.dSlaRemoved is null
                    where sr.liHdSectionId = @sectionId and (@slaId = 0 or sr.liSlaRightsSlaId = @slaId)
                    and (sr.liSlaRightsPersonId = p.iPersonId
                        or sr.liSlaRightsRoleId in (select liRolePersonRoleId from tRolePerson where liRolePersonPersonId = p.iPersonId)))";

        /// <summary>The requesters with a service level in the section (with slaId, that one).</summary>
        public static Task<IEnumerable<dynamic>> SuggestApplicantForSectionAsync(string pattern, int sectionId, int personId, int slaId, CancellationToken cancellationToken)
            => QuerySuggestionsAsync(PatternFilter + SlaInSectionFilter, new { pattern = pattern ?? string.Empty, sectionId, slaId }, cancellationToken);

        /// <summary>Whom a request in the section may be filed for: the requesters there, of the organization when accountId is given.</summary>
        public static Task<IEnumerable<dynamic>> SuggestRequestedForAsync(string pattern, int sectionId, int personId, int? accountId, CancellationToken cancellationToken)
            => QuerySuggestionsAsync(PatternFilter + SlaInSectionFilter + (accountId.HasValue ? " and p.liAccountId = @accountId" : ""),
                new { pattern = pattern ?? string.Empty, sectionId, slaId = 0, accountId }, cancellationToken);

        /// <summary>Persons who can approve: every active, visible person by name or e-mail.</summary>
        public static Task<IEnumerable<dynamic>> SuggestPersonForApprovalAsync(string pattern, CancellationToken cancellationToken)
            => QuerySuggestionsAsync(PatternFilter + " and p.bHidden = 0", new { pattern = pattern ?? string.Empty }, cancellationToken);

        /// <summary>Persons with an e-mail address matching the text; the current person first is not implied.</summary>
        public static Task<IEnumerable<dynamic>> SuggestEmailsAsync(string pattern, int currentPersonId, CancellationToken cancellationToken)
            => QuerySuggestionsAsync(PatternFilter + " and p.bHidden = 0 and (isnull(p.sPersonEmail, '') <> '' or isnull(p.Email2, '') <> '')", new { pattern = pattern ?? string.Empty }, cancellationToken);

        /// <summary>One person's suggestion row (also a removed or hidden one); null when there is none.</summary>
        public static dynamic SuggestOne(int personId)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query(SuggestOneSql, new { personId }, scope.Transaction).FirstOrDefault();
            }
        }

        private static readonly string SuggestOneSql = SuggestColumns.Substring(0, SuggestColumns.IndexOf("where p.dPersonRemoved", StringComparison.Ordinal)) + "where p.iPersonId = @personId";

        public static async Task<dynamic> SuggestOneAsync(int personId, CancellationToken cancellationToken)
        {
            using (var scope = ConnectionScope.Get())
            {
                return (await scope.Connection.QueryAsync(new CommandDefinition(SuggestOneSql, new { personId }, scope.Transaction, cancellationToken: cancellationToken))).FirstOrDefault();
            }
        }

        /// <summary>The same row as SuggestOneAsync: it carries no custom columns either.</summary>
        public static Task<dynamic> SuggestOneWithoutCustomAsync(int personId, CancellationToken cancellationToken) => SuggestOneAsync(personId, cancellationToken);

        /// <summary>The members of the group, by name; withSolverInfo is kept for the callers and the rows carry the solver counts either way.</summary>
        public static IEnumerable<dynamic> SuggestRoleMembers(int roleId, string pattern = "", bool withSolverInfo = false)
            => QuerySuggestions(PatternFilter + " and p.iPersonId in (select liRolePersonPersonId from tRolePerson where liRolePersonRoleId = @roleId)", new { roleId, pattern = pattern ?? string.Empty });

        public static IEnumerable<dynamic> SuggestAllSectionSolvers(int sectionId, string pattern)
            => QuerySuggestions(PatternFilter + SolverTeamOfSection, new { sectionId, pattern = pattern ?? string.Empty });

        public static IEnumerable<dynamic> SuggestAllExceptionalSectionSolvers(int sectionId, string pattern)
            => QuerySuggestions(PatternFilter + ExceptionalSolversOfSection, new { sectionId, pattern = pattern ?? string.Empty });

        public static IEnumerable<dynamic> SuggestSectionSolvers(int sectionId, int requesterId, string pattern)
            => QuerySuggestions(PatternFilter + SolversOfSectionForRequester, new { sectionId, requesterId, pattern = pattern ?? string.Empty });

        public static IEnumerable<dynamic> SuggestSectionExceptionalSolvers(int sectionId, int requesterId, string pattern)
            => QuerySuggestions(PatternFilter + ExceptionalSolversOfSection, new { sectionId, pattern = pattern ?? string.Empty });

        public static Task<IEnumerable<dynamic>> SuggestSolversForTicketsAsync(string ticketIds, string pattern, CancellationToken cancellationToken)
        {
            var ids = ParseIds(ticketIds);
            return QuerySuggestionsAsync(PatternFilter + SolverTeamOfEveryTicket, new { ticketIds = ids, ticketCount = ids.Count, pattern = pattern ?? string.Empty }, cancellationToken);
        }

        public static IEnumerable<dynamic> SuggestExceptionalSolversForTickets(string ticketIds, string pattern)
        {
            var ids = ParseIds(ticketIds);
            return QuerySuggestions(PatternFilter + ExceptionalSolversOfEveryTicket, new { ticketIds = ids, ticketCount = ids.Count, pattern = pattern ?? string.Empty });
        }

        /// <summary>The solver team of the section, for tickets about to move there.</summary>
        public static IEnumerable<dynamic> SuggestSectionSolversForTickets(string ticketIds, int sectionId, string pattern) => SuggestAllSectionSolvers(sectionId, pattern);

        public static IEnumerable<dynamic> SuggestSectionExceptionalSolversForTickets(string ticketIds, int sectionId, string pattern) => SuggestAllExceptionalSectionSolvers(sectionId, pattern);

        /// <summary>The one active person with this e-mail address; null when none or several have it.</summary>
        public static tPerson GetUnique(string email)
        {
            using (var scope = ConnectionScope.Get())
            {
                var persons = scope.Connection.Query<tPerson>(@"select top 2 * from tPerson
                    where dPersonRemoved is null and (sPersonEmail = @email or Email2 = @email)", new { email }, scope.Transaction).ToList();
                return persons.Count == 1 ? persons[0] : null;
            }
        }

        /// <summary>The one active person with this phone number; the guest when none or several have it.</summary>
        public static tPerson GetByPhoneNumber(string phoneNumber)
        {
            using (var scope = ConnectionScope.Get())
            {
                var persons = scope.Connection.Query<tPerson>(@"select top 2 * from tPerson
                    where dPersonRemoved is null and (sPersonPhone = @phoneNumber or sPersonMobile = @phoneNumber or Phone2 = @phoneNumber)",
                    new { phoneNumber }, scope.Transaction).ToList();
                return persons.Count == 1 ? persons[0] : GetGuest();
            }
        }

        public static bool IsAnyoneGuest(IEnumerable<int> personIds)
        {
            var ids = personIds.Distinct().ToList();
            if (ids.Count == 0)
            {
                return false;
            }
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.ExecuteScalar<int?>("select top 1 1 from tPerson where iPersonId in @ids and bPersonGuest = 1", new { ids }, scope.Transaction) == 1;
            }
        }

        #endregion

        #region Administration of users

        private static void SetFlag(IEnumerable<int> personIds, string assignment, object value)
        {
            var ids = personIds.ToList();
            using (var scope = ConnectionScope.Get())
            {
                scope.Connection.Execute("update tPerson set " + assignment + " where iPersonId in @ids", new { ids, value }, scope.Transaction);
            }
            foreach (int personId in ids)
            {
                ClearUserRightsCache(personId);
            }
        }

        /// <summary>Marks the persons removed now, or brings them back.</summary>
        public static void RemoveOrRecoverMultiple(string ids, bool remove) => SetFlag(ParseIds(ids), "dPersonRemoved = @value", remove ? DateTime.UtcNow : (DateTime?)null);

        public static void RemoveOrRecoverUser(int personId, bool remove) => SetFlag(new[] { personId }, "dPersonRemoved = @value", remove ? DateTime.UtcNow : (DateTime?)null);

        public static void ShowOrHideUser(int personId, bool hide) => SetFlag(new[] { personId }, "bHidden = @value", hide);

        public static void HideMultiple(string ids) => SetFlag(ParseIds(ids), "bHidden = @value", true);

        public static void ShowMultiple(string ids) => SetFlag(ParseIds(ids), "bHidden = @value", false);

        /// <summary>Gives the person the model person's settings (ProfileValue), in place of their own.</summary>
        public static void SetProfile(int personId, int modelPersonId)
        {
            using (var scope = ConnectionScope.Get())
            {
                scope.Connection.Execute("delete ProfileValue where PersonId = @personId and [Backup] = 0", new { personId }, scope.Transaction);
                scope.Connection.Execute(@"insert into ProfileValue (PersonId, ValueName, StringValue, IntValue, [Backup])
                    select @personId, ValueName, StringValue, IntValue, 0 from ProfileValue where PersonId = @modelPersonId and [Backup] = 0",
                    new { personId, modelPersonId }, scope.Transaction);
            }
        }

        #endregion

        /// <summary>The abbreviation of the person's language (tLocale), as the text editors show it.</summary>
        public string GetLocaleAbbr() => tLocale.GetLocaleAbbr(LocaleId());

        // The person lookups and names the act forms use.
        /// <summary>
        /// The person of the id or, with no id, the person of the e-mail address; null when none.
        /// </summary>
        public static tPerson Get(int? id, string email)
        {
            if (id.HasValue)
            {
                return Get(id.Value);
            }

            if (string.IsNullOrWhiteSpace(email))
            {
                return null;
            }

            var person = ActionInvoker<IPersonRepository>.InvokeAction(repository => repository.GetByEmail(email.Trim()));
            return person == null ? null : Get(person.iPersonId);
        }

        /// <summary>
        /// The name of the person's language as tLocale names it, else as the culture names it.
        /// </summary>
        public string CountryNameLocalized()
        {
            int localeId = LocaleId();
            return tLocale.GetLocaleName(localeId) ?? new CultureInfo(localeId).DisplayName;
        }

        // The knowledge article's date, apart from the other person members.
        /// <summary>A UTC date in the person's time zone, written as the named culture writes a short date.</summary>
        public string ConvertUtcDateToCultureInfoDate(DateTime date, string cultureName)
            => ConvertUtcDateToLocal(date).ToString("d", CultureInfo.GetCultureInfo(cultureName));

        /// <summary>
        /// Whether the person sees the events' no-charge costs on this ticket: the ticket's team
        /// (section and ticket solver, operator, manager, approval and solver group roles), as
        /// the ticket log list passes it to the events.
        /// </summary>
        public bool CanViewNoChargeCost(int hdTicketId)
            => HaveTicketRole(hdTicketId, null,
                TicketRoles.SectionSolver | TicketRoles.SectionOperator | TicketRoles.SectionManager
                | TicketRoles.TicketSolver | TicketRoles.TicketApprovalAuthority
                | TicketRoles.SectionExceptionalSolver | TicketRoles.TicketSolverGroupMember);

    }
}

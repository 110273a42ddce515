/*
 * Maps one row of dbo.tHdTicket for Dapper and gathers the queries and state-changing operations
 * that the web pages run against a ticket, as instance and static members. The solver, requester,
 * section, SLA and ticket type are loaded lazily from the ticket's key columns and cached in
 * private fields, which are mostly refreshed when the key no longer matches. Read-side helpers
 * open a ConnectionScope and run SQL through Dapper. Write-side operations (resolve, reopen,
 * change state, solver, section or SLA) build HTML message models and settings objects, pass them
 * to the API.SD.Ticket layer, and then copy recalculated columns back onto the instance. Many
 * instance methods only forward iHdTicketId to a static overload, so for those calls the object
 * needs little more than its id.
 */
using Mimerex.API;
using Mimerex.API.Common;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.SD.Model;
using Mimerex.API.Utils;
using Mimerex.Apps;
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Mappers.SD;
using Mimerex.WebApp.Models.Metadata;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Shared.Enums;
using Dapper;
using Dapper.Contrib.Extensions;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Mimerex.WebApp.Service.Common.Interfaces;
using System.Threading;
using Microsoft.Extensions.Options;

namespace Mimerex.WebApp.Models.Database
{
    /// <summary>
    /// Dapper.Contrib uses this table name for Connection.Get&lt;tHdTicket&gt;, which Get,
    /// ChangeSLA and SaveTicketChanges call. The other queries in this class name the table
    /// directly in their SQL text.
    /// </summary>
    [Dapper.Contrib.Extensions.Table("dbo.tHdTicket")]
    [TicketConditionalDisplayAttribute]
    public class tHdTicket
    {
        public enum BackResolutionState
        {
            OK,
            OutOfDeadlineOrCreation,
            InFuture
        }

        public class SuggestTicketModel
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public string ShortName { get; set; }
            public string NameWithTag { get; set; }
            public string Requester { get; set; }
            public string Solver { get; set; }
            public string Section { get; set; }
            public bool CustomWorkflow { get; set; }
            public bool Approving { get; set; }
        }

        /// <summary>
        /// Column-mapped properties follow. Dapper matches result columns to them by name, so their
        /// names must stay equal to the dbo.tHdTicket column names that the SELECT * queries and
        /// Get&lt;tHdTicket&gt; return.
        /// </summary>
        public virtual string AIDescription { get; set; }
        public virtual int? ApprovalId { get; set; }
        public virtual int? ClosedByPersonId { get; set; }
        public virtual DateTime? ClosedDate { get; set; }
        public virtual DateTime? CurrentSlaPauseStart { get; set; }
        public virtual DateTime? dHdTicket { get; set; }
        public virtual DateTime? dHdTicketDeadline { get; set; }
        public virtual DateTime? dHdTicketReceived { get; set; }
        public virtual DateTime? dHdTicketRemoved { get; set; }
        public virtual DateTime? dHdTicketResolved { get; set; }
        public virtual string FeedbackComment { get; set; }
        public virtual int? FeedbackExpertise { get; set; }
        public virtual int? FeedbackGeneral { get; set; }
        public virtual Guid? FeedbackLinkId { get; set; }
        public virtual int? FeedbackProfessionality { get; set; }
        public virtual int? FeedbackSolveSpeed { get; set; }
        public virtual int? FirstReactionActId { get; set; }
        public virtual DateTime? FirstReactionDeadline { get; set; }
        public virtual int? FirstReactionTriggeredByActId { get; set; }
        public virtual string FullTextSearch { get; set; }
        /// <summary>
        /// [ExplicitKey] tells Dapper.Contrib that the caller supplies iHdTicketId rather than the
        /// database, and it is the key that Connection.Get&lt;tHdTicket&gt;(id) looks up. The
        /// instance wrappers below forward this value to static overloads, so they report on
        /// whichever ticket row this id names.
        /// </summary>
        [ExplicitKey]
        public virtual int iHdTicketId { get; set; }
        public virtual int? iHdTicketSolverOrder { get; set; }
        public virtual int Impact { get; set; }
        public virtual string InternalTarget { get; set; }
        public virtual DateTime? InternalTargetDeadline { get; set; }
        public virtual bool IsSample { get; set; }
        public virtual string Keywords { get; set; }
        public virtual DateTime? LastActionDate { get; set; }
        public virtual int liHdTicketHdSectionId { get; set; }
        public virtual int? liHdTicketResolvedPersonId { get; set; }
        public virtual int liHdTicketSlaId { get; set; }
        public virtual int? liHdTicketSolverPersonId { get; set; }
        public virtual int? liHdTicketStartingActId { get; set; }
        public virtual int liHdTicketUserPersonId { get; set; }
        public virtual string mHdTicketNotice { get; set; }
        public virtual string mHdTicketUserContact { get; set; }
        public virtual DateTime? NextActionDeadline { get; set; }
        public virtual DateTime? OriginalDeadline { get; set; }
        public virtual int? Priority { get; set; }
        public virtual int? RelatedAccountId { get; set; }
        public virtual int RequestedForPersonId { get; set; }
        public virtual string sHdTicket { get; set; }
        public virtual string sHdTicketDeviceCode { get; set; }
        public virtual string sHdTicketGroup { get; set; }
        public virtual string sHdTicketMessageTag { get; set; }
        public virtual string sHdTicketUser { get; set; }
        public virtual string sHdTicketUserCompany { get; set; }
        public virtual string sHdTicketUserDepartment { get; set; }
        public virtual string sHdTicketUserEmail { get; set; }
        public virtual string sHdTicketUserMobile { get; set; }
        public virtual string sHdTicketUserOffice { get; set; }
        public virtual string sHdTicketUserPhone { get; set; }
        public virtual string sHdTicketUserWorkPosition { get; set; }
        public virtual string sHdTicketWaitingForEmail { get; set; }
        public virtual DateTime? ShiftedDeadline { get; set; }
        public virtual DateTime? ShiftedFirstReactionDeadline { get; set; }
        public virtual double? SlaPausedHours { get; set; }
        public virtual int? SolverGroupRoleId { get; set; }
        public virtual double? SumOfAllOpeningHoursIntervalsToCurrentTarget { get; set; }
        public virtual int TicketStateId { get; set; }
        public virtual int? TopTicketAlertId { get; set; }
        public virtual double? TravelHours { get; set; }
        public virtual double? TravelKm { get; set; }
        public virtual int Urgency { get; set; }
        public virtual string UserEmail2 { get; set; }
        public virtual string UserPhone2 { get; set; }
        public virtual double? WaitedForUserHours { get; set; }
        public virtual int? WaitingActId { get; set; }
        public virtual double? WorkHours { get; set; }

        /// <summary>
        /// Cache behind SolverPerson. Every read compares it with liHdTicketSolverPersonId before
        /// reusing it.
        /// </summary>
        private tPerson _solver;

        [Mimerex.API.Utils.Ignore]
        public tPerson SolverPerson
        {
            get
            {
                // Reloads only when a solver id is set and the cached person is missing or has
                // another id. When liHdTicketSolverPersonId is null, the current cache is returned
                // as it is, without a lookup.
                if (liHdTicketSolverPersonId.HasValue && (_solver == null || _solver.iPersonId != liHdTicketSolverPersonId.Value))
                {
                    _solver = tPerson.Get(liHdTicketSolverPersonId.Value);
                }
                return _solver;
            }
            set
            {
                // Keeps the id column and the cache in step. Null clears the id; otherwise the id
                // is taken from value.iPersonId. The given object itself becomes the cache, so the
                // getter does not reload it while the ids match.
                if (value == null)
                    liHdTicketSolverPersonId = null;
                else
                    liHdTicketSolverPersonId = value.iPersonId;

                _solver = value;
            }
        }

        [Mimerex.API.Utils.Ignore]
        public bool isShared => (tPerson.Get(liHdTicketUserPersonId)?.bPersonShared) ?? false;

        private tPerson _requesterPerson;

        [Mimerex.API.Utils.Ignore]
        public tPerson RequesterPerson
        {
            get
            {
                // The requester is rebuilt from the contact data copied onto the ticket row (name,
                // company, email, phones, office, department, position), not from the person
                // table. Only the portrait hash, AzureAdObjectId and locale come from the live
                // person record, and they are null when that record is missing. The account id is
                // resolved from the stored company text through tAccount.GetId. The rebuild runs
                // again only when liHdTicketUserPersonId changes.
                if (_requesterPerson == null || _requesterPerson.iPersonId != liHdTicketUserPersonId)
                {
                    tPerson requestPerson = tPerson.Get(liHdTicketUserPersonId);
                    _requesterPerson = new tPerson
                    {
                        iPersonId = liHdTicketUserPersonId,
                        sPerson = sHdTicketUser,
                        liAccountId = tAccount.GetId(sHdTicketUserCompany),
                        sPersonEmail = sHdTicketUserEmail,
                        sPersonPhone = sHdTicketUserPhone,
                        mPersonContact = mHdTicketUserContact,
                        sPersonMobile = sHdTicketUserMobile,
                        sPersonOffice = sHdTicketUserOffice,
                        sPersonDepartment = sHdTicketUserDepartment,
                        sPersonWorkPosition = sHdTicketUserWorkPosition,
                        Email2 = UserEmail2,
                        Phone2 = UserPhone2,
                        bPersonShared = isShared,
                        sPersonCompany = sHdTicketUserCompany,
                        PersonPortraitHash = requestPerson?.PersonPortraitHash,
                        AzureAdObjectId = requestPerson?.AzureAdObjectId,
                        iPersonLocaleId = requestPerson?.iPersonLocaleId
                    };
                }

                return _requesterPerson;
            }
            set
            {
                // Null resets the ticket to the guest person and clears every copied contact
                // field. A later read of RequesterPerson therefore rebuilds a guest person with
                // empty contact data.
                if (value == null)
                {
                    liHdTicketUserPersonId = tPerson.GetGuestPersonId();
                    sHdTicketUserCompany = null;
                    sHdTicketUser = null;
                    sHdTicketUserEmail = null;
                    sHdTicketUserPhone = null;
                    mHdTicketUserContact = null;
                    sHdTicketUserMobile = null;
                    sHdTicketUserOffice = null;
                    sHdTicketUserDepartment = null;
                    sHdTicketUserWorkPosition = null;
                    UserEmail2 = null;
                    UserPhone2 = null;
                    return;
                }

                // A person whose id is zero or below is stored as the guest person. Its contact
                // details are still copied below, so the ticket keeps the given name, email and
                // phones under the guest id.
                if (value.iPersonId > 0)
                {
                    liHdTicketUserPersonId = value.iPersonId;
                }
                else
                {
                    liHdTicketUserPersonId = tPerson.GetGuestPersonId();
                }
                sHdTicketUser = value.sPerson;
                // The company is first set from the linked account's name when liAccountId has a
                // value, but the check after the copies lets a non-null sPersonCompany win.
                // Example: account 7 named A with sPersonCompany B gives B; sPersonCompany null
                // gives A; no account and a null company give null.
                sHdTicketUserCompany = value.liAccountId.HasValue ? tAccount.Get(value.liAccountId.Value).sAccount: value.sPersonCompany;
                sHdTicketUserEmail = value.sPersonEmail;
                sHdTicketUserPhone = value.sPersonPhone;
                mHdTicketUserContact = value.mPersonContact;
                sHdTicketUserMobile = value.sPersonMobile;
                sHdTicketUserOffice = value.sPersonOffice;
                sHdTicketUserDepartment = value.sPersonDepartment;
                sHdTicketUserWorkPosition = value.sPersonWorkPosition;
                UserEmail2 = value.Email2;
                UserPhone2 = value.Phone2;
                if (value.sPersonCompany != null)
                {
                    sHdTicketUserCompany = value.sPersonCompany;
                }
            }
        }

        private TicketType _type;

        [Mimerex.API.Utils.Ignore]
        public TicketType Type
        {
            get
            {
                // The type is fetched by ticket id through the section join on first read and then
                // kept. Unlike Section and SLA, the cache is not checked against
                // liHdTicketHdSectionId. A null result leaves _type null, so the lookup is
                // repeated on the next read.
                if (_type == null)
                {
                    _type = GetType(iHdTicketId);  
                }
                return _type;
            }
        }

        [Mimerex.API.Utils.Ignore]
        public bool BackResolutionEnabled
        {
            get
            {
                // Back resolution counts as enabled only when the ticket type exists and has
                // BackResolveDeadlineHours above zero. Null, zero or negative hours, or no type at
                // all, give false.
                if (Type != null)
                {
                    if (Type.BackResolveDeadlineHours.HasValue)
                    {
                        return Type.BackResolveDeadlineHours.Value > 0;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Cache behind Section. The getter refreshes it whenever liHdTicketHdSectionId differs
        /// from the cached section's iHdSectionId. The lookup uses tHdSection.GetWithRemoved with
        /// that id.
        /// </summary>
        private tHdSection _section;
        [Mimerex.API.Utils.Ignore]
        public tHdSection Section
        {
            get
            {
                if (_section == null || _section.iHdSectionId != liHdTicketHdSectionId)
                {
                    _section = tHdSection.GetWithRemoved(liHdTicketHdSectionId);
                }
                return _section;
            }
        }

        /// <summary>
        /// Cache behind SLA. It is reloaded by id whenever liHdTicketSlaId changes, for example
        /// after ChangeSLA copies the recalculated SLA id onto this instance.
        /// </summary>
        private tSla _sla;
        [Mimerex.API.Utils.Ignore]
        public tSla SLA
        {
            get
            {
                if (_sla == null || _sla.iSlaId != liHdTicketSlaId)
                {
                    _sla = tSla.Get(liHdTicketSlaId);
                }
                return _sla;
            }
        }

        [Mimerex.API.Utils.Ignore]
        public DateTime SuggestResolveDate
        {
            get
            {
                // Each read calls dbo.fSuggestResolutionDate for the stored ticket id, and nothing
                // is cached. When the query returns no row, FirstOrDefault yields
                // DateTime.MinValue.
                using (var scope = ConnectionScope.Get())
                {
                    return scope.Connection.Query<DateTime>(
                        @"SELECT dbo.fSuggestResolutionDate(@TicketId) LastResolutionDate",
                        new { TicketId = this.iHdTicketId },
                        scope.Transaction
                    ).FirstOrDefault();
                }
            }
        }

        [Mimerex.API.Utils.Ignore]
        public tAccount RelatedAccount
        {
            get
            {
                // Matches the account by name. The SQL function yields a company name for the
                // ticket, and the first tAccount row with exactly that sAccount and no dRemoved is
                // returned, or null if there is none.
                using (var scope = ConnectionScope.Get())
                {
                    return scope.Connection.Query<tAccount>(
                        @"
                    SELECT * 
                    FROM tAccount WHERE sAccount = dbo.fRelatedCompany(@TicketId) AND dRemoved IS NULL",
                        new { TicketId = this.iHdTicketId },
                        scope.Transaction
                    ).FirstOrDefault();
                }
            }
        }

        [Mimerex.API.Utils.Ignore]
        public IEnumerable<tPerson> RequestParticipants
        {
            get
            {
                // Ids of zero or below get an empty sequence without touching the database.
                // Otherwise only iPersonId and sPerson are copied from each participant, so the
                // returned persons are partial records. The list is materialized on every read.
                if (iHdTicketId <= 0)
                {
                    return Enumerable.Empty<tPerson>();
                }
                return TicketParticipant.Get(iHdTicketId, true).Select(p => new tPerson { iPersonId = p.iPersonId, sPerson = p.sPerson }).ToList();
            }
        }

        public DateTime? GetDeadlineAcordingSLA()
        {
            // Returns null without querying when dHdTicket is missing, or when the SLA is missing
            // or has no nSlaDeadlineHours. Otherwise fDeadline is applied to dHdTicket with the
            // SLA's deadline hours and opening-hours calendar. When the view marks the ticket's
            // SLA as paused (SlaPause = 1), fDeadline is applied again to that result with
            // SlaPausedHours. First() throws InvalidOperationException when vHdTicket has no row
            // for the ticket.
            using (var scope = ConnectionScope.Get())
            {
                return !this.dHdTicket.HasValue ? (DateTime?)null :
                       this.SLA == null || !this.SLA.nSlaDeadlineHours.HasValue ? (DateTime?)null :
                            scope.Connection.Query<DateTime?>(
                                @"select CASE WHEN vHdTicket.SlaPause = 1 THEN dbo.fDeadline(@openingHours, dbo.fDeadline(@openingHours, @From, @deadlineHours), vHdTicket.SlaPausedHours) 
                    ELSE dbo.fDeadline(@openingHours, @From, @deadlineHours) END
                    from vHdTicket
                    where liHdTicketId=@ticketId",
                                new{
                                    openingHours = this.SLA.liOpeningHoursId,
                                    deadlineHours = this.SLA.nSlaDeadlineHours,
                                    From = this.dHdTicket.Value,
                                    ticketId = this.iHdTicketId
                                },
                                scope.Transaction
                            )
                            .First();
            }
        }

        /// <summary>
        /// This and the wrappers below pass iHdTicketId to the static methods further down, and
        /// each of those opens its own scope and queries the stored row. Unsaved edits on this
        /// instance do not affect their answers.
        /// </summary>
        public bool CanBeResolved()
        {
            return CanBeResolved(iHdTicketId);
        }

        public bool IsInResolvedState()
        {
            return IsInResolvedState(iHdTicketId);
        }

        /// <summary>
        /// Unlike its neighbours, this reads the in-memory dHdTicketRemoved value, not the
        /// database.
        /// </summary>
        public bool IsRemoved()
        {
            return dHdTicketRemoved.HasValue;
        }

        public bool IsResolved()
        {
            return IsResolved(iHdTicketId);
        }

        public bool IsClosed()
        {
            return IsClosed(iHdTicketId);
        }

        public override string ToString()
        {
            // C# turns a null part into an empty string, so a ticket without a message tag prints
            // as "Name ()".
            return sHdTicket + " (" + sHdTicketMessageTag + ")";
        }

        public bool CanRead(int personId)
        {
            return CanRead(iHdTicketId, personId);
        }

        public bool CanResolve(int personId)
        {
            return CanResolve(iHdTicketId, personId);
        }

        public bool CanReopen(int personId)
        {
            return CanReopen(iHdTicketId, personId);
        }

        public bool CanUserReopen(int personId)
        {
            return CanUserReopen(iHdTicketId, personId);
        }

        public bool HaveNotClosedSubrequests()
        {
            return HaveNotClosedSubrequests(iHdTicketId);
        }

        /// <summary>
        /// Returns the first state offered for this ticket with the given behaviour, or 0 when
        /// none; see the static overload.
        /// </summary>
        public int NextState(TicketStateBehavior.BehaviorId stateBahavior)
        {
            return NextState(iHdTicketId, stateBahavior);
        }

        public IEnumerable<StateRequiredColumnModel> EmptyRequiredFieldsForState(int stateId)
        {
            // Lists the required columns of the stored ticket that are still empty for a move into
            // stateId. TicketState does the work.
            return Mimerex.API.SD.TicketState.GetEmptyRequiredFieldsForState(iHdTicketId, stateId);
        }

        /// <summary>
        /// Vrati osoby, ktere se mohou vyjadrit v aktivnim schvalovacim procesu
        /// </summary>
        public IEnumerable<tPerson> ApprovalAuthorities()
        {
            return ApprovalAuthorities(iHdTicketId);
        }

        public CustomColumns CustomColumns()
        {
            // Builds the custom columns for the signed-in person from PersonPrincipal. The
            // overload below lets the caller choose whose view is built.
            return CustomColumns(iHdTicketId, PersonPrincipal.CurrentPersonId);
        }

        public CustomColumns CustomColumns(int personId)
        {
            return CustomColumns(iHdTicketId, personId);
        }

        public bool CanBeSolverReopen()
        {
            return CanBeSolverReopen(iHdTicketId);
        }

        public void SaveCustomColumns(int personId, IEnumerable<ColumnValueWithCustom> values)
        {
            SaveCustomColumns(iHdTicketId, personId, values);
        }

        public int ApprovalEnter(int schemaId, string approvalNotice, Guid? attachmentsStoreId, int? createPersonId)
        {
            // Wraps the notice and any uploaded attachments into an HtmlTextModel. Through the ref
            // parameter it also fills a null createPersonId with the signed-in person, so .Value
            // in the overload below has a value.
            var notice = PrepareApiHtmlTextModel(approvalNotice, attachmentsStoreId, ref createPersonId);

            return ApprovalEnter(schemaId, notice, createPersonId);
        }

        public int ApprovalEnter(int schemaId, HtmlTextModel approvalNotice, int? createPersonId, int? nextStep = null)
        {
            // createPersonId.Value throws InvalidOperationException when it is null; only the
            // string overload fills it in. After the approval is entered, sHdTicketWaitingForEmail
            // is cleared on this instance only, and nothing here writes that change to the
            // database.
            var approvalId = Approval.EnterBySchema(iHdTicketId, schemaId, createPersonId.Value, approvalNotice, null, nextStep);
            sHdTicketWaitingForEmail = null; // vynuluj, prestane se zobrazovat v ticketu

            return approvalId;
        }

        public int ApprovalEnterByPerson(int personId, double expirationHours, HtmlTextModel approvalNotice, int? createPersonId)
        {
            // Same pattern as ApprovalEnter, except the approval goes to a single person with an
            // expiry in hours instead of following a schema. The same .Value rule applies to
            // createPersonId.
            var approvalId = Approval.EnterByPerson(this.iHdTicketId, personId, expirationHours, createPersonId.Value, approvalNotice);
            sHdTicketWaitingForEmail = null; // vynuluj, prestane se zobrazovat v ticketu

            return approvalId;
        }

        public int ApprovalEnterByPerson(int personId, double expirationHours, String approvalNotice, Guid? attachmentsStoreId, int? createPersonId)
        {
            var notice = PrepareApiHtmlTextModel(approvalNotice, attachmentsStoreId, ref createPersonId);

            return ApprovalEnterByPerson(personId, expirationHours, notice, createPersonId);
        }

        public static HtmlTextModel PrepareApiHtmlTextModel(string notice, Guid? attachmentsStoreId, ref int? createPersonId)
        {
            // The ??= operator keeps an explicit author and falls back to the signed-in person
            // only when the value is null. Because the parameter is ref, the caller sees the
            // filled-in id.
            createPersonId ??= PersonPrincipal.CurrentPersonId;

            IEnumerable<Mimerex.API.Common.Model.IAttachment> attachments = null;
            // Attachments are read from the ITemporaryDocumentsStore in the DI container only when
            // a store id is given. Otherwise the HtmlTextModel is built with null attachments.
            if (attachmentsStoreId.HasValue)
            {
                var tempDocService = DIContainerAccessor.Get<ITemporaryDocumentsStore>();
                attachments = tempDocService.ToApiAttachments(attachmentsStoreId.Value);
            }
            return new HtmlTextModel(notice, attachments);
        }


        public bool isTicketApprovalAuthority(int personId)
        {
            // Passes the in-memory section id to the role check. The static version makes the
            // section optional and skips the role cache.
            return isTicketApprovalAuthority(this.iHdTicketId, personId, this.liHdTicketHdSectionId);
        }

        public bool CanPersonCancelApproval(int personId)
        {
            return canPersonCancelApproval(iHdTicketId, personId);
        }

        /// <summary>
        /// Vraci novy status podle schvaleni se kterym je ticket vytvoren.
        /// Null znamena, ze status neni potreba menit
        /// </summary>
        public Int32? ApprovalChangeState(ApprovalResult aResult)
        {
            int newStateId;
            using (var scope = ConnectionScope.Get())
            {
                // The SQL is built from a fixed prefix, one of three fixed column names chosen by
                // the switch, and a fixed suffix. Example: Rejected yields "left join TicketState
                // TSN on TSN.id = TS.OnRejectedStateId ... where TS.id = HDT.TicketStateId and
                // TS.Removed is null", which is the state configured for a rejection from the
                // ticket's current state.
                String procede = "select TSN.id\r\nfrom TicketState TS\r\nleft join tHdTicket HDT on HDT.iHdTicketId = @ticketId\r\nleft join TicketState TSN on TSN.id = TS.";
                switch (aResult)
                {
                    case ApprovalResult.Accepted:
                        procede = procede + "OnApprovalStateId";
                        break;
                    case ApprovalResult.Rejected:
                        procede = procede + "OnRejectedStateId";
                        break;
                    case ApprovalResult.Canceled:
                        procede = procede + "OnCanceledStateId";
                        break;
                    // Any other ApprovalResult throws before a transaction is opened or any SQL
                    // runs.
                    default:
                        throw new NotImplementedException("Operation " + aResult + " not implemented for approval result.");
                }
                procede = procede + "\r\nwhere TS.id = HDT.TicketStateId and TS.Removed is null";
                try
                {
                    // The single read runs in an explicit transaction. A failure rolls it back and
                    // rethrows the original exception with throw; rather than a new one.
                    scope.BeginTransaction();

                    // QueryFirstOrDefault<int> gives 0 when no row comes back, for example when
                    // the current state is removed. That 0 is returned as a non-null Int32?.
                    newStateId = scope.Connection.QueryFirstOrDefault<int>(
                        procede,
                        new
                        {
                            ticketId = iHdTicketId
                        },
                        scope.Transaction);

                    scope.CommitTransaction();
                    return newStateId;
                }
                catch (Exception)
                {
                    scope.RollbackTransaction();
                    throw;
                }
            }
        }

        public bool CanEdit(int personId)
        {
            return CanEdit(iHdTicketId, personId);
        }

        public bool HasSolver()
        {
            // Goes through SolverPerson, so it may load the person. A solver id whose person
            // lookup returns null counts as no solver, and a solver group on its own does not
            // count.
            return SolverPerson != null;
        }

        public int GetCurrentStateId()
        {
            // Reads the stored current state through TicketState and returns 0 when none is found.
            var ticketState = Mimerex.API.SD.TicketState.GetCurrentStateByTicketId(iHdTicketId);
            if (ticketState != null)
            {
                return ticketState.id;
            }
            return 0;
        }

        public static IEnumerable<tHdTicket> GetSelectedList(String idList)
        {
            using (var scope = ConnectionScope.Get())
            {
                // idList is split on commas by dbo.tfSplitString and inner-joined to tickets, so
                // ids without a ticket are dropped. Dapper's Query is buffered by default, so all
                // rows are read before the scope is disposed.
                return scope.Connection.Query<tHdTicket>(
                    @"SELECT t.*
                    FROM dbo.tfSplitString(@ids, ',') AS s
                    INNER JOIN tHdTicket AS t ON t.iHdTicketId = s.word",
                    new { ids = idList },
                    scope.Transaction);
            }
        }

        public static async Task<IEnumerable<object>> TicketSuggestionAsync(string suggest, string whereCondition=null, int count = 50, CancellationToken cancellationToken = default)
        {
            //odstraneni quotu
            var chars = new List<string> { "\"", "'", "*"};
            foreach (var ch in chars)
            {
                suggest = suggest.Replace(ch, " ");
            }
            var bannedStrings = "@ # ? ; % & ( ) = | { } [ ] ; : § < > ' - ^ . / !".Split(' ').ToList();

            // With full-text search enabled for the signed-in person, the text is split on
            // whitespace and rebuilt with single spaces. Empty tokens and tokens made only of
            // banned strings are dropped, while kept tokens keep their banned characters. Example:
            // "net - (x)  a.b" becomes "net (x) a.b": "-" strips to nothing and is dropped, "(x)"
            // strips to "x" and is kept whole, and the double space produces an empty token that
            // is skipped.
            if (PersonPrincipal.CurrentPerson.GetCachedFTSEnabled())
            {
                string[] splitted = suggest.Split(null as char[]);
                string res = "";
                foreach (string str in splitted)
                {
                    string chckStr = str;
                    foreach (string bs in bannedStrings)
                    {
                        chckStr = chckStr.Replace(bs, "");
                    }

                    // str.Length == 0 catches empty tokens from consecutive whitespace.
                    // chckStr.Length == 0 catches tokens made only of banned strings.
                    if (!(chckStr.Length == 0 || str.Length == 0)) //pridani jen platnych retezcu (nebo jen bannedStrings) a ne prazdne retezce
                    {
                        if (!string.IsNullOrEmpty(res))
                        {
                            res += " ";
                        }

                        res += str;
                    }
                }

                suggest = res;
            }

            using (var scope = ConnectionScope.Get())
            {
                // spTicketSearch does the matching. It receives the cleaned text, the signed-in
                // person's id, the row cap and an optional where condition, all as parameters. The
                // Buffered flag reads all rows before the scope ends, and the token can cancel the
                // command.
                var response = await scope.Connection.QueryAsync(
                    new CommandDefinition(
                        "spTicketSearch",
                        new
                        {
                            suggest = suggest,
                            personId = PersonPrincipal.CurrentPersonId,
                            maxRows = count,
                            whereCondition = whereCondition
                        },
                        scope.Transaction,
                        commandType: CommandType.StoredProcedure,
                        flags: CommandFlags.Buffered,
                        cancellationToken: cancellationToken
                    )
                );

                return response;
            }
        }

        public static async Task<object> SpecificTicketSuggestionAsync(int id, CancellationToken cancellationToken)
        {
            using var scope = ConnectionScope.Get();
            // Returns one dynamic row with TicketId, TicketName and TicketNameWithTag, or null
            // when the id does not exist. Under SQL Server's default null concatenation, a NULL
            // message tag makes TicketNameWithTag NULL.
            var response = await scope.Connection.QueryAsync(new CommandDefinition(@"
                SELECT iHdTicketId AS TicketId, sHdTicket AS TicketName, sHdTicket + ' (' + sHdTicketMessageTag + ')' AS TicketNameWithTag FROM  tHdTicket WHERE iHdTicketId = @ticketId",
                   new { ticketId = id },
                   scope.Transaction,
                   commandType: CommandType.Text,
                   flags: CommandFlags.Buffered,
                   cancellationToken: cancellationToken)
                );

            return response.FirstOrDefault();
        }

        public static tHdTicket Get(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                // Dapper.Contrib's Get returns null when no row has this key. ResolveTicket and
                // GetStartingAct use this method to reread the stored row.
                return scope.Connection.Get<tHdTicket>(id, scope.Transaction);
            }
        }

        public static IEnumerable<SelectListItem> GetImpactList(int? currentValue)
        {
            // The empty initial value is replaced at once. Items come from the localized values of
            // the Impact column. With a current value, only the item whose id equals it is
            // selected; without one, the item whose nOrder equals tColumn.ImpactUrgencyDefault is.
            // Select is lazy, so the values are mapped each time the result is enumerated.
            IEnumerable<SelectListItem> result = Enumerable.Empty<SelectListItem>();

            var values = tColumn.LocalizedValues(tColumn.GetId("Impact", nameof(tHdTicket)));
            result = values.Select(
                item => new SelectListItem
                {
                    Text = item.LocalizedColumnValue,
                    Value = item.iColumnValueId.ToString(),
                    Selected = currentValue.HasValue ? item.iColumnValueId.Equals(currentValue.Value) : item.nOrder == tColumn.ImpactUrgencyDefault
                }
            );
            return result;
        }

        /// <summary>
        /// Hodnota pro dany SD System
        /// </summary>
        [Mimerex.API.Utils.Ignore]
        public static tColumnValue DefaultImpact
        {
            get
            {
                // Picks the first unlocalized Impact value whose nOrder equals
                // ImpactUrgencyDefault, or null if none. Each read queries again.
                using (var _scope = ConnectionScope.Get())
                {
                    var result = tColumn.Values(tColumn.GetId("Impact", nameof(tHdTicket)));
                    return result.Where(cv => cv.nOrder == tColumn.ImpactUrgencyDefault).FirstOrDefault();
                }
            }
        }

        public static IEnumerable<SelectListItem> GetUrgencyList(int? currentValue)
        {
            // Same rules as GetImpactList, applied to the Urgency column. It shares the
            // ImpactUrgencyDefault order for the preselected item.
            IEnumerable<SelectListItem> result = Enumerable.Empty<SelectListItem>();

            var values = tColumn.LocalizedValues(tColumn.GetId("Urgency", nameof(tHdTicket)));
            result = values.Select(
                item => new SelectListItem
                {
                    Text = item.LocalizedColumnValue,
                    Value = item.iColumnValueId.ToString(),
                    Selected = currentValue.HasValue ? item.iColumnValueId.Equals(currentValue.Value) : item.nOrder == tColumn.ImpactUrgencyDefault
                }
            );
            return result;
        }

        [Mimerex.API.Utils.Ignore]
        public static tColumnValue DefaultUrgency
        {
            get
            {
                // Same lookup as DefaultImpact, applied to Urgency, and it returns null when no
                // value has the default order.
                using (var _scope = ConnectionScope.Get())
                {
                    var result = tColumn.Values(tColumn.GetId("Urgency", nameof(tHdTicket)));
                    return result.Where(cv => cv.nOrder == tColumn.ImpactUrgencyDefault).FirstOrDefault();
                }
            }
        }

        public static IEnumerable<SelectListItem> GetPriorityList(int? currentValue)
        {
            // Differs from Impact and Urgency in two ways. The label is the short localized text,
            // and with no current value the item whose sExtra1 equals "1" is preselected.
            // DefaultPriority below instead chooses by nOrder == tColumn.PriorityDefault, so the
            // two defaults rely on different settings.
            IEnumerable<SelectListItem> result = Enumerable.Empty<SelectListItem>();

            var values = tColumn.LocalizedValues(tColumn.GetId("Priority", nameof(tHdTicket)));
            result = values.Select(
                item => new SelectListItem
                {
                    Text = item.LocalizedColumnValueShort,
                    Value = item.iColumnValueId.ToString(),
                    Selected = currentValue.HasValue ? item.iColumnValueId.Equals(currentValue.Value) : item.sExtra1 == "1"
                }
            );
            return result;
        }

        [Mimerex.API.Utils.Ignore]
        public static tColumnValue DefaultPriority
        {
            get
            {
                // Returns the first Priority value whose nOrder equals tColumn.PriorityDefault, or
                // null.
                using (var _scope = ConnectionScope.Get())
                {
                    var result = tColumn.Values(tColumn.GetId("Priority", nameof(tHdTicket)));
                    return result.Where(cv => cv.nOrder == tColumn.PriorityDefault).FirstOrDefault();
                }
            }
        }

        public static TicketType GetType(int id)
        {
            // The type is reached through the stored ticket's section. A missing ticket, section
            // or type gives null. This static method takes an int, so it overloads
            // object.GetType() rather than replacing it.
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<TicketType>(@"
                select TicketType.* from tHdTicket
                inner join tHdSection on liHdTicketHdSectionId = iHdSectionId
                inner join TicketType on TicketTypeId=id
                where iHdTicketId=@ticketId",
                    new { ticketId = id },
                    scope.Transaction).FirstOrDefault();
            }
        }

        /// <summary>
        /// Priznak jestli zadost je ve stavu schvalovani
        /// </summary>
        public static bool IsInApprovalState(int id)
        {
            // The LEFT JOIN plus isnull turns a missing state or a NULL flag into false. A missing
            // ticket yields no row, which FirstOrDefault also turns into false.
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<bool>(@"
                select isnull(IsApprovalState,0) IsApprovalState
                from tHdTicket T
                left join TicketState TS on TS.id = T.TicketStateId
                where T.iHdTicketId = @TicketId",
                    new { TicketId = id },
                    scope.Transaction).FirstOrDefault();
            }
        }

        /// <summary>
        /// Vraci retezec stavu dostupnych z daneho stavu
        /// </summary>
        /// <param name="id">ID zadosti</param>
        /// <param name="changeStateMode">Mod pro ktery se maji stavy vratit</param>
        /// <returns></returns>
        public static IEnumerable<TicketState> GetAvailableStates(int id, TicketStateModel.ChangeStateMode changeStateMode)
        {
            // Default list: every state ftTicketStateListIncResolved offers for the ticket, in the
            // function's Order, with names localized to the signed-in person's locale. The LEFT
            // JOIN keeps a state that has no localization row and leaves its localized columns
            // null.
            string sqlText = @"
SELECT TState.TicketState AS _TicketState, ft.id, ft.[Order], ft.TicketStateBehaviorId, TState.LocalizedState, TState.SendNotificationForRequester, TState.SolverGroupRoleId
FROM ftTicketStateListIncResolved(@TicketId) ft
LEFT JOIN vTicketStateLoc TState ON TState.id = ft.id AND TState.TicketStateLocaleId = @iLocaleId
ORDER BY ft.[Order] ASC";
            using (var scope = ConnectionScope.Get())
            {
                // These lookups run before the mode is examined. A null result from
                // tHdSection.GetByTicket makes the next line throw NullReferenceException.
                var isClosed = IsClosed(id);
                var section = tHdSection.GetByTicket(id);
                var sectionLocaleId = section.DefaultLanguageId;
                var ticketTypeId = section.TicketTypeId;
                switch (changeStateMode)
                {
                    case TicketStateModel.ChangeStateMode.SendMessage:
                    case TicketStateModel.ChangeStateMode.EditTicket:
                        // A closed ticket is offered only the non-removed states with behaviour id
                        // 11 that belong to the section's ticket type. An open ticket gets the
                        // default list.
                        if (isClosed)
                        {
                            return scope.Connection.Query<TicketState>(@"
                                SELECT TS.TicketState AS _TicketState, TS.*
                                FROM vTicketStateLoc TS 
                                WHERE TS.TicketStateBehaviorId = @CloseBehaviorId AND TS.TicketTypeId = @ticketTypeId AND TS.TicketStateLocaleId = @iLocaleId AND TS.Removed is null",
                                new { iLocaleId = PersonPrincipal.CurrentPerson.LocaleId(), ticketTypeId = ticketTypeId, CloseBehaviorId = 11 },
                                scope.Transaction);
                        }
                        return scope.Connection.Query<TicketState>(sqlText, new { iLocaleId = PersonPrincipal.CurrentPerson.LocaleId(), TicketId = id }, scope.Transaction);

                    case TicketStateModel.ChangeStateMode.ChangeSolver:
                        var listState = new List<TicketState>();

                        // Three cases. Closed tickets get the type-independent behaviour-11 states
                        // (TicketTypeId IS NULL). Tickets whose current state has the Resolve
                        // behaviour get the reachable list without behaviour 11. All others get
                        // ftTicketStateList. Each case also loads solver instructions localized to
                        // the section's default language, with SolverInstructions as the fallback.
                        if (isClosed)
                        {
                            listState = scope.Connection.Query<TicketState>(@"
                            SELECT TicketState AS _TicketState, TS.id, TS.[Order], TS.TicketStateBehaviorId, TS.SendNotificationForRequester, TS.SolverGroupRoleId
                                , TS.LocalizedState, ISNULL(tLoc.mLocalization, TS.SolverInstructions) AS [LocalizedInstructions]
                            FROM vTicketStateLoc TS 
                            LEFT JOIN dbo.tLocalization AS tLoc ON tLoc.sTable = 'TicketState' AND tLoc.sAttribute = 'SolverInstructions' AND tLoc.iRecordId = TS.id AND tLoc.iLocaleId = @sectionLocaleId
                            WHERE TS.TicketStateBehaviorId = 11 AND TicketTypeId IS NULL AND TS.TicketStateLocaleId = @iLocaleId and TS.Removed IS NULL",
                                new { iLocaleId = PersonPrincipal.CurrentPerson.LocaleId(), sectionLocaleId = sectionLocaleId },
                                scope.Transaction).ToList();
                        }
                        else if (IsInResolvedState(id))
                        {
                            listState = scope.Connection.Query<TicketState>(@"
SELECT TState.TicketState AS _TicketState, TState.id, TState.[Order], TState.TicketStateBehaviorId, TState.SolverGroupRoleId
    , TState.LocalizedState, ISNULL(tLoc.mLocalization, TState.SolverInstructions) AS [LocalizedInstructions]
FROM ftTicketStateListIncResolved(@TicketId) ft
    INNER JOIN vTicketStateLoc TState ON TState.id = ft.id AND TState.TicketStateLocaleId = @iLocaleId 
    LEFT JOIN dbo.tLocalization AS tLoc ON tLoc.sTable = 'TicketState' AND tLoc.sAttribute = 'SolverInstructions' AND tLoc.iRecordId = TState.id AND tLoc.iLocaleId = @sectionLocaleId
WHERE TState.TicketStateBehaviorId <> 11 AND TState.Removed is null
ORDER BY ft.[Order] ASC",
                                new { TicketId = id, iLocaleId = PersonPrincipal.CurrentPerson.LocaleId(), sectionLocaleId = sectionLocaleId },
                                scope.Transaction).ToList();
                        }
                        else
                        {
                            listState = scope.Connection.Query<TicketState>(@"
SELECT TState.TicketState AS _TicketState, TState.id, TState.[Order], TState.TicketStateBehaviorId, TState.SendNotificationForRequester, TState.SolverGroupRoleId
    , TState.LocalizedState, ISNULL(tLoc.mLocalization, TState.SolverInstructions) AS [LocalizedInstructions]
FROM ftTicketStateList(@TicketId) ft
    INNER JOIN vTicketStateLoc TState ON TState.id = ft.id AND TState.TicketStateLocaleId = @iLocaleId 
    LEFT JOIN dbo.tLocalization AS tLoc ON tLoc.sTable = 'TicketState' AND tLoc.sAttribute = 'SolverInstructions' AND tLoc.iRecordId = TState.id AND tLoc.iLocaleId = @sectionLocaleId
WHERE TState.Removed is null
ORDER BY ft.[Order] ASC",
                                new { TicketId = id, iLocaleId = PersonPrincipal.CurrentPerson.LocaleId(), sectionLocaleId = sectionLocaleId },
                                scope.Transaction).ToList();
                        }

                        // Only this branch materializes the rows and rewrites the inline images in
                        // the instructions. The other modes return Dapper's buffered result
                        // unchanged.
                        ConvertCIDHtmlToDocumentGet(listState);
                        return listState;

                    // Lists approval states with ApprovalAutoStart = 0 that the current state can
                    // move to, other than the current state, within the section's ticket type and
                    // not removed. An approval state offers its OnApproval, OnRejected, OnCanceled
                    // and OnExpired targets. A non-approval state with TransitToAllStates offers
                    // every such state. Otherwise only the TicketStateRelation targets of the
                    // current state count.
                    case TicketStateModel.ChangeStateMode.HaveApprove:
                        return scope.Connection.Query<TicketState>(@"
select TSF.TicketState as _TicketState, TSF.*
from tHdTicket HDT
join tHdSection HDS on HDS.iHdSectionId = HDT.liHdTicketHdSectionId
join TicketState TS on TS.id = HDT.TicketStateId
join vTicketStateLoc TSF on TSF.TicketTypeId = HDS.TicketTypeId AND TSF.TicketStateLocaleId = @iLocaleId
where HDT.iHdTicketId = @TicketId
    and TSF.id in (
        select TS2.id from TicketState TS2
        where (TS.IsApprovalState = 1 and TS2.IsApprovalState = 1 and TS2.ApprovalAutoStart = 0 and TS2.id in (select OnApprovalStateId from TicketState where id = TS.id
                            union
                            select OnRejectedStateId from TicketState where id = TS.id
                            union
                            select OnCanceledStateId from TicketState where id = TS.id
                            union
                            select OnExpiredStateId from TicketState where id = TS.id) and TS2.id <> TS.id) or
                (TS.IsApprovalState = 0 and TS.TransitToAllStates = 1 and TS2.IsApprovalState = 1 and TS2.ApprovalAutoStart = 0 and TS2.id <> TS.id) or
                (TS.IsApprovalState = 0 and TS.TransitToAllStates = 0 and TS2.IsApprovalState = 1 and TS2.ApprovalAutoStart = 0 and TS2.id in (select EndTicketStateId from TicketStateRelation where BeginTicketStateId = TS.id))
         and TS2.Removed is null
    ) and TSF.Removed IS NULL
order by [Order]",
                        new { TicketId = id, iLocaleId = PersonPrincipal.CurrentPerson.LocaleId() },
                        scope.Transaction);

                    // The default list minus the ticket's current state, with ApprovalAutoStart
                    // added. Example: states A, B and C offered while the ticket is in B return A
                    // and C.
                    case TicketStateModel.ChangeStateMode.QuickChange:
                        return scope.Connection.Query<TicketState>(@"
SELECT TState.TicketState AS _TicketState, TState.ApprovalAutoStart, ft.id, ft.[Order], ft.TicketStateBehaviorId, TState.LocalizedState, TState.SendNotificationForRequester
FROM ftTicketStateListIncResolved(@TicketId) ft
LEFT JOIN vTicketStateLoc TState ON TState.id = ft.id AND TState.TicketStateLocaleId = @iLocaleId
LEFT JOIN tHdTicket T on T.iHdTicketId = @TicketId
WHERE ft.id != T.TicketStateId
ORDER BY ft.[Order] ASC", new { TicketId = id, iLocaleId = PersonPrincipal.CurrentPerson.LocaleId() }, scope.Transaction);

                    // The remaining modes behave like SendMessage and EditTicket, except that a
                    // closed ticket gets the type-independent behaviour-11 states rather than
                    // those of its own ticket type.
                    default:
                        if (isClosed)
                        {
                            return scope.Connection.Query<TicketState>(@"
SELECT TicketState AS _TicketState, TS.*
FROM vTicketStateLoc TS 
WHERE TS.TicketStateBehaviorId = 11 AND TicketTypeId IS NULL AND TS.TicketStateLocaleId = @iLocaleId and TS.Removed is null",
                                new { iLocaleId = PersonPrincipal.CurrentPerson.LocaleId() },
                                scope.Transaction);
                        }
                        return scope.Connection.Query<TicketState>(sqlText, new { iLocaleId = PersonPrincipal.CurrentPerson.LocaleId(), TicketId = id }, scope.Transaction);
                }
            }
        }


        /// <summary>
        /// Rewrites each item's LocalizedInstructions in place through
        /// AttachmentHelper.InsertIntextImageToHtml. The list itself is not copied.
        /// </summary>
        private static void ConvertCIDHtmlToDocumentGet(List<TicketState> model)
        {
            foreach (var item in model)
            {
                item.LocalizedInstructions = Mimerex.WebApp.Infrastructure.AttachmentHelper.InsertIntextImageToHtml(item.LocalizedInstructions);
            }
        }

        public static async Task<IEnumerable<TicketState>> GetAvailableSectionStatesAsync(int sectionId, string query, CancellationToken cancellationToken)
        {
            using var scope = ConnectionScope.Get();

            // Works from a section, not a ticket: the section's ticket type is looked up, and that
            // type's behaviour-1 state is the starting point. Returned states have behaviour 1, 2
            // or 10 and are behaviour-1 states or targets reachable from it by the same three
            // rules HaveApprove uses. SolverGroupRoleId is kept only when the section grants that
            // role a solver-group right. A null query turns the name filter off; otherwise the
            // filter is a case- and accent-insensitive substring match on TicketState.
            var sqlText = @"DECLARE @TicketTypeId int
SET @TicketTypeId = (SELECT TicketTypeId FROM tHdSection WHERE iHdSectionId = @sectionId)
SELECT ts.TicketState AS _TicketState, ts.id, ts.[Order], ts.TicketStateBehaviorId, SolverGroupRoleId = CASE WHEN ts.SolverGroupRoleId IS NOT NULL AND EXISTS(SELECT TOP 1 1 FROM tHdSectionRights SR WHERE SR.SolverGroup = 1 AND SR.liHdSectionRightsRoleId = ts.SolverGroupRoleId AND SR.liHdSectionRightsHdSectionId = @sectionId) 
        THEN ts.SolverGroupRoleId 
        ELSE NULL 
    END
    , ts.LocalizedState, ISNULL(tLoc.mLocalization, ts.SolverInstructions) AS [LocalizedInstructions]
FROM vTicketStateLoc AS ts
LEFT JOIN dbo.tLocalization AS tLoc ON tLoc.sTable = 'TicketState' AND tLoc.sAttribute = 'SolverInstructions' AND tLoc.iRecordId = id AND tLoc.iLocaleId = (select DefaultLanguageId from tHdSection where iHdSectionId = @sectionId)
WHERE TicketStateLocaleId = @iLocaleId AND TicketTypeId = @TicketTypeId
    AND TicketStateBehaviorId IN (1, 2, 10)
    AND id IN (	SELECT id FROM TicketState WHERE TicketTypeId = @TicketTypeId AND 1 IN (SELECT TransitToAllStates FROM TicketState WHERE TicketTypeId = @TicketTypeId AND TicketStateBehaviorId = 1) AND 0 IN (SELECT IsApprovalState FROM TicketState WHERE TicketTypeId = @TicketTypeId AND TicketStateBehaviorId = 1)
                UNION
                SELECT EndTicketStateId FROM TicketStateRelation WHERE BeginTicketStateId = (SELECT TOP 1 id FROM TicketState WHERE TicketTypeId = @TicketTypeId AND TicketStateBehaviorId = 1) AND 0 IN (SELECT TransitToAllStates FROM TicketState WHERE TicketTypeId = @TicketTypeId AND TicketStateBehaviorId = 1) AND 0 IN (SELECT IsApprovalState FROM TicketState WHERE TicketTypeId = @TicketTypeId AND TicketStateBehaviorId = 1)
                UNION 
                SELECT id FROM TicketState WHERE TicketTypeId = @TicketTypeId AND 1 IN (SELECT IsApprovalState FROM TicketState WHERE TicketTypeId = @TicketTypeId AND TicketStateBehaviorId = 1) 
                            AND id IN (SELECT OnApprovalStateId FROM TicketState WHERE TicketTypeId = @TicketTypeId AND TicketStateBehaviorId = 1
                                        UNION
                                        SELECT OnRejectedStateId FROM TicketState WHERE TicketTypeId = @TicketTypeId AND TicketStateBehaviorId = 1
                                        UNION
                                        SELECT OnCanceledStateId FROM TicketState WHERE TicketTypeId = @TicketTypeId AND TicketStateBehaviorId = 1
                                        UNION
                                        SELECT OnExpiredStateId FROM TicketState WHERE TicketTypeId = @TicketTypeId AND TicketStateBehaviorId = 1)
                UNION
                SELECT id FROM TicketState WHERE TicketTypeId = @TicketTypeId AND TicketStateBehaviorId = 1 )
    AND (@query IS NULL OR TicketState LIKE '%' + @query + '%' COLLATE Latin1_General_CI_AI) AND Removed IS NULL
ORDER BY [Order] ASC";

            var response = await scope.Connection.QueryAsync<TicketState>(
                new CommandDefinition(
                    sqlText,
                    new { sectionId = sectionId, query = query, iLocaleId= PersonPrincipal.CurrentPerson.LocaleId() },
                    scope.Transaction,
                    commandType: CommandType.Text,
                    flags: CommandFlags.Buffered,
                    cancellationToken: cancellationToken
                )
            );

            // The rows are materialized so the inline-image rewrite can change the items before
            // they are returned.
            var response2 = response.ToList();
            ConvertCIDHtmlToDocumentGet(response2);
            return response2;
        }

        /// <summary>
        /// Multi-ticket variant. ticketIds is passed to the SQL table functions as one string.
        /// MQChange uses ftTicketStateMultiList and ChangeSolver uses ftTicketsStateIntersectList,
        /// both localized for the signed-in person. Every other mode throws
        /// NotImplementedException.
        /// </summary>
        public static IEnumerable<TicketState> GetAvailableStates(string ticketIds, TicketStateModel.ChangeStateMode changeStateMode)
        {
            using (var scope = ConnectionScope.Get())
            {
                String sqlText;
                if (changeStateMode == TicketStateModel.ChangeStateMode.MQChange)
                {
                    sqlText = @"
                        SELECT ft.TicketState AS _TicketState, ft.id, ft.TicketState, ft.[Order], ft.TicketStateBehaviorId, TState.LocalizedState, TState.LocalizedInstructions
                        FROM ftTicketStateMultiList(@ticketIds) ft
                        INNER JOIN vTicketStateLoc TState ON TState.id = ft.id AND TState.TicketStateLocaleId = @iLocaleId
                        ORDER BY [Order]
                        ";
                    return scope.Connection.Query<TicketState>(sqlText, new { ticketIds = ticketIds, iLocaleId = PersonPrincipal.CurrentPerson.LocaleId() }, scope.Transaction);
                }
                else if (changeStateMode == TicketStateModel.ChangeStateMode.ChangeSolver)
                {
                    sqlText = @"
                            SELECT ft.TicketState AS _TicketState, ft.id, ft.TicketState, ft.[Order], ft.TicketStateBehaviorId, TState.LocalizedState, TState.LocalizedInstructions
                            FROM dbo.ftTicketsStateIntersectList(@ticketIds) ft
                            INNER JOIN vTicketStateLoc TState ON TState.id = ft.id AND TState.TicketStateLocaleId = @iLocaleId
                            ORDER BY [Order] ASC";
                    return scope.Connection.Query<TicketState>(sqlText, new { ticketIds = ticketIds, iLocaleId = PersonPrincipal.CurrentPerson.LocaleId() }, scope.Transaction);
                }
                else
                {
                    throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// Vraci vsechny instance SLA, ktere lze pouzit v ticketu dle prav osoby a SLA targetu
        /// </summary>
        /// <param name="ticketId"></param>
        /// <returns></returns>
        public static IEnumerable<tSla> GetSLAList(int ticketId)
        {
            // The first part returns SLAs granted through vSlaAccess to the ticket's section and
            // requester; when the requester subquery yields nothing, the first guest person is
            // used. The second part returns the SLA currently on the ticket, so that SLA is listed
            // even without access. UNION drops the duplicate when both parts return the same SLA,
            // and the result is ordered by nSlaQuality, highest first.
            var sqlText = @"
SELECT DISTINCT
    iSlaId,
    sSla,
    mSlaDesc,
    nSlaQuality,
    LocalizedSla,
    LocalizedSlaDesc
FROM vSlaLoc
LEFT JOIN vSlaAccess SA ON SA.liSlaAccessSlaId=vSlaLoc.iSlaId
WHERE
    vSlaLoc.SlaLocaleId = @iLocaleId
    AND SA.liSlaAccessHdSectionId=(
        SELECT TOP 1 liHdTicketHdSectionId FROM tHdTicket WHERE iHdTicketId=@iHdTicketId
    )
    AND SA.liSlaAccessPersonId=
        ISNULL((
            SELECT TOP 1 liHdTicketUserPersonId FROM tHdTicket WHERE iHdTicketId=@iHdTicketId
        ), (SELECT TOP 1 iPersonId FROM tPerson WHERE bPersonGuest = 1))
    AND vSlaLoc.dSlaRemoved IS NULL
UNION
SELECT DISTINCT
    iSlaId,
    sSla,
    mSlaDesc,
    nSlaQuality,
    LocalizedSla,
    LocalizedSlaDesc
FROM vSlaLoc
WHERE vSlaLoc.SlaLocaleId = @iLocaleId
    AND vSlaLoc.iSlaId=(
        SELECT TOP 1 liHdTicketSlaId FROM tHdTicket WHERE iHdTicketId=@iHdTicketId
    )
ORDER BY nSlaQuality DESC";
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<tSla>(
                    sqlText,
                    new
                    {
                        iHdTicketId = ticketId,
                        iLocaleId = PersonPrincipal.CurrentPerson.LocaleId(),
                    }
                );
            }
        }

        public static CustomColumns CustomColumns(int id, int personId)
        {
            // Creates a new CustomColumns on every call. The instance overloads and
            // SaveCustomColumns all go through here, so nothing is cached between calls.
            return new CustomColumns(id, personId);
        }

        /// <summary>
        /// Kontrola, jestli je mozne ticket reopenout jinym stavem nez ten definovany v BehaviorId
        /// To je condition pri reopen, za kterých jsou editovatelné poledu "nastavit nový stav" a "termín vyřešení"
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool CanBeSolverReopen(int id)
        {
            // True when the stored ticket has a resolution time. COUNT on the key gives 0 or 1,
            // and a missing ticket gives 0. This is the same test IsResolved makes.
            using (var scope = ConnectionScope.Get())
            {
                var number = scope.Connection.Query<int>(
                    @"SELECT COUNT(*) FROM tHdTicket WHERE iHdTicketId = @TicketId AND dHdTicketResolved IS NOT NULL",
                    new { TicketId = id },
                    scope.Transaction).SingleOrDefault();

                return number != 0;
            }
        }

        /// <summary>
        /// Kontrola, jestli je mozne ticket vyresit
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool CanBeResolved(int id)
        {
            // True when at least one state that ftTicketStateListIncResolved offers for the ticket
            // has the Resolve behaviour.
            using (var scope = ConnectionScope.Get())
            {
                var number = scope.Connection.Query<int>(
                    @"SELECT COUNT(*) FROM ftTicketStateListIncResolved(@TicketId) WHERE TicketStateBehaviorId = @BehaviorId",
                    new { TicketId = id, BehaviorId = TicketStateBehavior.BehaviorId.Resolve },
                    scope.Transaction).SingleOrDefault();

                return number != 0;
            }
        }

        /// <summary>
        /// Kontrola, jestli je ticket ve stavu, kteryko je ikonizovan autoVyreseno
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool IsInResolvedState(int id)
        {
            // Checks the behaviour of the current state, not dHdTicketResolved, so the result can
            // differ from IsResolved. A missing state compares as NULL and yields 0. A missing
            // ticket yields no row, and SingleOrDefault gives 0. Both cases mean false.
            using (var scope = ConnectionScope.Get())
            {
                var number = scope.Connection.Query<int>(
                    @"
                SELECT CASE WHEN TicketStateBehaviorId = @BehaviorId THEN 1 ELSE 0 END AS bInResolvedState 
                FROM tHdTicket T 
                left join TicketState TS on T.TicketStateId = TS.id 
                WHERE iHdTicketId = @TicketId",
                    new { TicketId = id, BehaviorId = TicketStateBehavior.BehaviorId.Resolve },
                    scope.Transaction).SingleOrDefault();

                return number != 0;
            }
        }

        /// <summary>
        /// Kontrola, jestli je ticket vyreseny
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool IsResolved(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                // Tests the stored dHdTicketResolved timestamp. The key makes the count 0 or 1.
                var number = scope.Connection.Query<int>(
                    @"SELECT COUNT(*) FROM tHdTicket WHERE (dHdTicketResolved IS NOT NULL) AND iHdTicketId = (@TicketId)",
                    new { TicketId = id },
                    scope.Transaction).SingleOrDefault();

                return number != 0;
            }
        }

        /// <summary>
        /// Kontrola, jestli je ticket uzavreny
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool IsClosed(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                // Tests the stored ClosedDate. GetAvailableStates uses this to switch to the
                // behaviour-11 lists.
                var number = scope.Connection.Query<int>(
                    @"SELECT COUNT(*) FROM tHdTicket WHERE (ClosedDate IS NOT NULL) AND iHdTicketId = (@TicketId)",
                    new { TicketId = id },
                    scope.Transaction).SingleOrDefault();

                return number != 0;
            }
        }

        public static int NextState(int id, TicketStateBehavior.BehaviorId stateBehavior)
        {
            using (var scope = ConnectionScope.Get())
            {
                // Returns the id of a state the function offers for the ticket with the requested
                // behaviour. FirstOrDefault gives 0 when there is none.
                var stateId = scope.Connection.Query<int>(
                    @"SELECT TOP 1 id FROM ftTicketStateListIncResolved(@TicketId) WHERE TicketStateBehaviorId = @behaviorId",
                    new { TicketId = id, behaviorId = stateBehavior },
                    scope.Transaction).FirstOrDefault();

                return stateId;
            }
        }

        /// <summary>
        /// Kotnrola, zda ma tiket vazbu na nevyresene subpozadavky
        /// </summary>
        /// <param name="id">Id zkoumaneho ticketu</param>
        /// <returns>True v pripade, ze existuje navazny podpozadavek</returns>
        public static bool HaveNotClosedSubrequests(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                // Follows vTicketRelation from this ticket as BeginHdTicketId to related tickets.
                // It keeps only the relation type whose TicketRelationTypeBehaviorId is 3 and
                // related tickets that are not removed. Each related ticket yields 1 when its
                // ClosedDate is NULL and 0 otherwise.
                IEnumerable<int> result = scope.Connection.Query<int>(@"
                SELECT
                    CASE WHEN
                        ET.ClosedDate IS NULL
                        THEN 1
                        ELSE 0
                    END AS bHdTicketNotClosed
                FROM tHdTicket AS BT
                LEFT JOIN vTicketRelation AS TR ON TR.BeginHdTicketId = BT.iHdTicketId
                LEFT JOIN tHdTicket AS ET ON TR.EndHdTicketId = ET.iHdTicketId
                LEFT JOIN TicketRelationType AS TRT ON TRT.id = TR.TicketRelationTypeId
                WHERE
                TR.BeginHdTicketId = @iHdTicketId
                AND ET.dHdTicketRemoved IS NULL
                AND TR.TicketRelationTypeId = (SELECT id FROM TicketRelationType WHERE TicketRelationTypeBehaviorId = 3)", new { iHdTicketId = id },
                scope.Transaction);

                // Stops at the first open related ticket. No related tickets, or only closed ones,
                // give false.
                foreach (var r in result)
                {
                    if (r == 1)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Vraci priznak, jestli u ticketu probiha schvalovani
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool ApprovalInProgress(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                // An approval counts as running exactly when the ticket's ApprovalId is set. A
                // missing ticket gives no row, and SingleOrDefault returns false.
                var result = scope.Connection.Query<Boolean>(@"SELECT CAST(CASE WHEN ApprovalId IS NOT NULL THEN 1 ELSE 0 END AS bit)
                    FROM tHdTicket
                    WHERE iHdTicketId = @iHdTicketId",
                    new { iHdTicketId = id },
                    scope.Transaction).SingleOrDefault();

                return result;
            }
        }

        /// <summary>
        /// Vraci priznak, jestli v aktualni fazi schvalovani se ma vyjadrit zadatel (false = vyjadrit se muze jen vysetrovatel)
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool ApprovalRequesterStep(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                // Joins the ticket's current approval to its items and their schema items and
                // takes one row's AuthorityRequester, with NULL mapped to 0. When there is no
                // ticket, no approval or no item, ExecuteScalar finds no value and Dapper returns
                // false.
                return scope.Connection.ExecuteScalar<bool>(@"SELECT top 1 CAST(CASE WHEN AuthorityRequester IS NOT NULL THEN AuthorityRequester ELSE 0 END AS bit)
                    FROM tHdTicket t 
                    join tHdTicketApproval ta on t.ApprovalId=ta.iHdTicketApprovalId
                    join tHdTicketApprovalItem ai on ta.iHdTicketApprovalId=ai.liHdTicketApprovalItemHdTicketApprovalId
                    INNER JOIN tApprovalSchemaItem ON iApprovalSchemaItemId = liHdTicketApprovalItemApprovalSchemaItemId
                    WHERE t.iHdTicketId = @iHdTicketId",
                    new { iHdTicketId = id },
                    scope.Transaction);
            }

        }

        public static dynamic GetCurrentStateApprovalSettings(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                // Returns a dynamic row with the current state's approval settings. Because of the
                // inner join, it returns null when the ticket or its state is missing.
                return scope.Connection.Query<dynamic>(@"
select ts.IsApprovalState, ts.ApprovalAutoStart, ts.ApprovalPersonId, ts.ApprovalSchemaId, ts.ApprovalExpirationHours
from tHdTicket t
inner join TicketState ts on ts.id = t.TicketStateId
where t.iHdTicketId = @iHdTicketId",
                    new { iHdTicketId = id },
                    scope.Transaction).FirstOrDefault();
            }
        }

        public static Boolean IsCurrentStateApprovalState(int id)
        {
            var stateSettings = GetCurrentStateApprovalSettings(id);

            // A null row gives false; otherwise the dynamic IsApprovalState value is cast to bool.
            return stateSettings != null && (bool)stateSettings.IsApprovalState;
        }

        public static bool TicketEnableApproval(int ticketId)
        {
            using (var scope = ConnectionScope.Get())
            {
                // True when the current state is an approval state, or when at least one
                // non-removed approval state with ApprovalAutoStart = 0 is reachable by the same
                // three rules HaveApprove uses. Here the transit-to-all rule counts all states of
                // the section's ticket type. A missing ticket gives no row, which FirstOrDefault
                // turns into false.
                return scope.Connection.Query<bool>(@"select
cast (case when TS.IsApprovalState = 1 then 1
    else case when 
        (select count(*) 
            from TicketState TS2
            where
            ((TS.TransitToAllStates = 1 and TS.IsApprovalState = 0 and TS2.TicketTypeId = HDS.TicketTypeId)			
            or (TS.TransitToAllStates = 0 and TS.IsApprovalState = 0
                and TS2.id in(select EndTicketStateId from TicketStateRelation where BeginTicketStateId = TS.id))
            or (TS.IsApprovalState = 1  
                and TS2.id in(select OnApprovalStateId Id from TicketState where id = TS.id
                            union
                            select OnRejectedStateId Id from TicketState where id = TS.id
                            union
                            select OnCanceledStateId Id from TicketState where id = TS.id
                            union
                            select OnExpiredStateId Id from TicketState where id = TS.id)
                            ))
            and TS2.IsApprovalState = 1
            and TS2.ApprovalAutoStart = 0
            and TS2.Removed is null) > 0 then 1 
        else 0 
    end
end as bit) EnableApproval
from tHdTicket HDT
JOIN tHdSection AS HDS ON HDS.iHdSectionId=HDT.liHdTicketHdSectionId
join TicketState TS on TS.id = HDT.TicketStateId
where HDT.iHdTicketId = @ticketId",
                new { ticketId = ticketId },
                scope.Transaction).FirstOrDefault();
            }
        }

        /// <summary>
        /// Vraci id sekce pro konkretni ticket.
        /// </summary>
        /// <param name="id">TCID</param>
        /// <returns>Id sekce</returns>
        public static int GetSectionId(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                // 0 stands for "ticket not found". GetSection and GetSectionEmail test for it
                // before going on.
                int result = scope.Connection.Query<int>(@"select liHdTicketHdSectionId from tHdTicket where iHdTicketId=@ticketId",
                    new { ticketId = id },
                scope.Transaction).FirstOrDefault();
                return result;
            }
        }

        public static tHdSection GetSection(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                // GetSectionId opens its own scope inside this one. The section row is then read
                // by key through Dapper.Contrib.
                int sectionId = GetSectionId(id);
                if (sectionId == 0)
                {
                    return null;
                }
                return scope.Connection.Get<tHdSection>(sectionId, scope.Transaction);
            }
        }

        public static string GetSectionEmail(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                // After the id check, the e-mail is read with a second query that joins ticket and
                // section. A NULL sHdSectionEmail comes back as null.
                int sectionId = GetSectionId(id);
                if (sectionId == 0)
                {
                    return null;
                }
                string mailSection = (string)scope.Connection.Query<string>(@"
SELECT sHdSectionEmail 
FROM tHdTicket
    INNER JOIN tHdSection ON iHdSectionId = liHdTicketHdSectionId 
WHERE iHdTicketId=@ticketId",
                new { ticketId = id },
                scope.Transaction).FirstOrDefault();
                return mailSection;
            }
        }

        /// <summary>
        /// Vraci true pokud osoba ma pravo videt ticket (v aplikaci musi byt ale jeste pouzit na kazde vstupni bode CanReadTicket())
        /// Vysetrovatel / Operator v sekci ticketu / Spravce sekce
        /// </summary>
        public static bool CanRead(int id, int personId)
        {
            // Delegates entirely to PersonRights.CanReadTicket, which takes the person first and
            // the ticket second.
            return Mimerex.API.Common.PersonRights.CanReadTicket(personId, id);
        }

        /// <summary>
        /// Vraci, zda zadana osoba muze vyresit ticket (v aplikaci musi byt ale jeste pouzit na kazde vstupni bode CanResolveTicket())
        /// </summary>
        /// <param name="id">ID ticketu (pozadavku)</param>
        /// <param name="personId">ID osoby</param>
        /// <returns></returns>
        public static bool CanResolve(int id, int personId)
        {
            // Any one of the six roles is enough, because the flags are OR-ed into one mask.
            // CanReopen below uses the identical mask.
            return tPerson.HaveTicketRole(personId, id, roles:(tPerson.TicketRoles.SectionSolver|
                                                            tPerson.TicketRoles.SectionOperator|
                                                            tPerson.TicketRoles.SectionManager|
                                                            tPerson.TicketRoles.TicketSolver|
                                                            tPerson.TicketRoles.TicketApprovalAuthority|
                                                            tPerson.TicketRoles.TicketSolverGroupMember));
        }

        /// <summary>
        /// Vraci, zda zadana osoba muze reopenout ticket (v aplikaci musi byt ale jeste pouzit na kazde vstupni bode CanReopenTicket())
        /// </summary>
        /// <param name="id">ID ticketu (pozadavku)</param>
        /// <param name="personId">ID osoby</param>
        /// <returns></returns>
        public static bool CanReopen(int id, int personId)
        {
            return tPerson.HaveTicketRole(personId, id, roles:(tPerson.TicketRoles.SectionSolver|
                                                            tPerson.TicketRoles.SectionOperator|
                                                            tPerson.TicketRoles.SectionManager|
                                                            tPerson.TicketRoles.TicketSolver|
                                                            tPerson.TicketRoles.TicketApprovalAuthority|
                                                            tPerson.TicketRoles.TicketSolverGroupMember));
        }

        /// <summary>
        /// Vraci, zda zadana osoba muze reopenout ticket jako zadatel (v aplikaci musi byt ale jeste pouzit na kazde vstupni bode CanUserReopenTicket())
        /// </summary>
        /// <param name="id">ID ticketu (pozadavku)</param>
        /// <param name="personId">ID osoby</param>
        /// <returns></returns>
        public static bool CanUserReopen(int id, int personId)
        {
            // The requester-side counterpart: only the requester-or-requester-manager role and the
            // request-participant role qualify.
            return tPerson.HaveTicketRole(personId, id, roles:(tPerson.TicketRoles.TicketRequesterOrRequesterManager|
                                                            tPerson.TicketRoles.TicketRequestParticipant));
        }

        /// <summary>
        /// Vraci osoby, ktere se mohou vyjadrit v aktivnim schvalovacim procesu
        /// </summary>
        /// <param name="id">ID ticketu (pozadavku)</param>
        public static IEnumerable<tPerson> ApprovalAuthorities(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                // Returns full person rows from vApprovalAuthority for the ticket, leaves out
                // hidden and removed people, and sorts by name.
                return scope.Connection.Query<tPerson>(@"
                SELECT
                    tPerson.*
                FROM vApprovalAuthority
                INNER JOIN tPerson ON iPersonId = liApprovalAuthorityPersonId
                WHERE liApprovalAuthorityHdTicketId = @iHdTicketId
                AND bHidden = 0 AND dPersonRemoved IS NULL
                ORDER BY sPerson",
                    new { iHdTicketId = id },
                    scope.Transaction);
            }
        }

        /// <summary>
        /// Vraci true, pokud zadana osoba muze koordinovat zadany ticket nebo je v roli schvalovatele a je v aktivnim schvalovaci procesu
        /// </summary>
        /// <param name="id">ID ticketu (pozadavku)</param>
        /// <param name="personId">ID osoby</param>
        public static bool isTicketApprovalAuthority(int id, int personId, int? sectionId = null)
        {
            // Tests only the approval-authority role and passes useCache: false so the role cache
            // is bypassed. sectionId may be null.
            return tPerson.HaveTicketRole(personId, id, sectionId, roles:tPerson.TicketRoles.TicketApprovalAuthority, useCache:false);
        }

        /// <summary>
        /// Vraci true, pokud zadana osoba muze zrusit aktivni schvalovaci proces
        /// </summary>
        /// <param name="id">ID ticketu (pozadavku)</param>
        /// <param name="personId">ID osoby</param>
        public static bool canPersonCancelApproval(int id, int personId)
        {
            // Returns false unless ApprovalInProgress is true. After that, section solvers,
            // operators and managers, the ticket's solver or a solver-group member qualify
            // (checked without cache), and so do global administrators. Unlike CanResolve, the
            // approval-authority role on its own is not enough.
            if (ApprovalInProgress(id))
            {
                return (tPerson.HaveTicketRole(personId, id, roles:(tPerson.TicketRoles.SectionSolver|
                                                                tPerson.TicketRoles.SectionOperator|
                                                                tPerson.TicketRoles.SectionManager|
                                                                tPerson.TicketRoles.TicketSolver|
                                                                tPerson.TicketRoles.TicketSolverGroupMember), useCache:false) ||
                    tPerson.HaveGlobalRoles(personId, tPerson.GlobalRoles.Administrator, false));
            }

            return false;
        }

        /// <summary>
        /// Vraci true, pokud zadana osoba muze editovat pozadavek (krom notice)
        /// </summary>
        /// <param name="id">ID ticketu (pozadavku)</param>
        /// <param name="personId">ID osoby</param>
        public static bool CanEdit(int id, int personId)
        {
            // Uses the same five roles as the first check in canPersonCancelApproval, without
            // cache. CanPersonCloseTicket below uses the identical mask.
            return tPerson.HaveTicketRole(personId, id, roles:(tPerson.TicketRoles.SectionSolver|
                                                            tPerson.TicketRoles.SectionOperator|
                                                            tPerson.TicketRoles.SectionManager|
                                                            tPerson.TicketRoles.TicketSolver|
                                                            tPerson.TicketRoles.TicketSolverGroupMember), useCache:false);
        }

        /// <summary>
        /// Vraci true, pokud zadana osoba muze uzavrit pozadavek
        /// </summary>
        public static bool CanPersonCloseTicket(int id, int personId)
        {
            return tPerson.HaveTicketRole(personId, id, roles:(tPerson.TicketRoles.SectionSolver|
                                                            tPerson.TicketRoles.SectionOperator|
                                                            tPerson.TicketRoles.SectionManager|
                                                            tPerson.TicketRoles.TicketSolver|
                                                            tPerson.TicketRoles.TicketSolverGroupMember), useCache:false);
        }

        /// <summary>
        /// Vraci pocatecni akci tiketu
        /// </summary>
        /// <param name="id">ID ticketu</param>
        public static tAct GetStartingAct(int id)
        {
            // The outer scope is opened without its variable and wraps both lookups. The method
            // returns null when the ticket does not exist or has no starting act id.
            using (ConnectionScope.Get())
            {
                tHdTicket ticket = tHdTicket.Get(id);
                return ticket?.liHdTicketStartingActId == null ? null : tAct.Get(ticket.liHdTicketStartingActId.Value);
            }
        }

        public static void SaveCustomColumns(int id, int personId, IEnumerable<ColumnValue> values)
        {
            // Builds a CustomColumns for the given person and lets it store the values.
            CustomColumns(id, personId).UpdateValues(values);
        }

        public static bool MarkAsReadSingleEvent(int? actId, int? approvalItemId, int personId)
        {
            int cnt = 0;
            using (var scope = ConnectionScope.Get())
            {
                try
                {
                    // Marks one act, one approval item or both as seen by the person, within one
                    // transaction. Each mark deletes any existing PersonEventDisplay row for that
                    // pair before inserting, so repeated calls leave exactly one row.
                    // spCalcUnreadTicket then supplies the unread count, and the method returns
                    // true when the count is 0.
                    scope.BeginTransaction();
                    if (actId != null)
                    {
                        scope.Connection.Execute($@"DELETE FROM PersonEventDisplay WHERE PersonId = @PersonId AND ActId= @ActId 
                        INSERT INTO PersonEventDisplay(PersonId,ActId)
                        VALUES (@PersonId,@ActId)",
                                                new { ActId = actId, PersonId = personId }, scope.Transaction);
                    }
                    if (approvalItemId != null)
                    {
                        scope.Connection.Execute($@"DELETE FROM PersonEventDisplay WHERE PersonId = @personId AND TicketApprovalItemId=@approvalItemId
                        INSERT INTO PersonEventDisplay(PersonId,TicketApprovalItemId)
                        VALUES (@personId,@approvalItemId)",
                                                new { approvalItemId = approvalItemId, personId = personId }, scope.Transaction);
                    }

                    cnt = CalcUnreadTicket(actId, approvalItemId, personId);
                    scope.CommitTransaction();
                }
                catch (Exception)
                {
                    // A failure is rolled back and not rethrown. cnt still holds its initial 0, so
                    // the method then returns true.
                    scope.RollbackTransaction();
                }
            }
            return cnt == 0;
        }

        public static bool MarkAsUnreadSingleEvent(int? actId, int? approvalItemId, int personId)
        {
            int cnt = 0;
            using (var scope = ConnectionScope.Get())
            {
                try
                {
                    scope.BeginTransaction();
                    // Starting from the always-false 1=0 lets each optional id be added with OR.
                    // Example: actId 5 and no approval item give WHERE (PersonId=@personId AND
                    // (1=0 OR ActId=@actId)). With neither id, nothing is deleted.
                    string where = "1=0";
                    if (actId != null)
                    {
                        where += " OR ActId=@actId";
                    }

                    if (approvalItemId != null)
                    {
                        where += " OR TicketApprovalItemId=@approvalItemId";
                    }

                    scope.Connection.Execute($@"DELETE FROM PersonEventDisplay
                     WHERE (PersonId=@personId AND ({where}));",
                     new { personId = personId, actId = actId, approvalItemId = approvalItemId }
                     , scope.Transaction);
                    // Same recount and return rule as MarkAsReadSingleEvent, including the true
                    // result after a swallowed failure.
                    cnt = CalcUnreadTicket(actId, approvalItemId, personId);
                    scope.CommitTransaction();
                }
                catch (Exception)
                {
                    scope.RollbackTransaction();
                }
            }
            return cnt == 0;
        }

        private static int CalcUnreadTicket(int? actId, int? approvalItemId, int personId, int ticketId = 0)
        {
            using (var scope = ConnectionScope.Get())
            {
                using (var comm = scope.Connection.CreateCommand())
                {
                    if (ticketId != 0)
                    {
                        var p = comm.CreateParameter();
                        p.ParameterName = "@HdTicketId";
                        p.Value = ticketId;
                        comm.Parameters.Add(p);
                    }
                    else
                    {
                        var p1 = comm.CreateParameter();
                        p1.ParameterName = "@ActId";
                        p1.Value = actId;
                        var p2 = comm.CreateParameter();
                        p2.ParameterName = "@ApprovalItemId";
                        p2.Value = approvalItemId;
                        comm.Parameters.Add(p1);
                        comm.Parameters.Add(p2);
                    }

                    var p3 = comm.CreateParameter();
                    p3.ParameterName = "@PersonId";
                    p3.Value = personId;

                    comm.CommandText = "dbo.spCalcUnreadTicket";
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.Transaction = scope.Transaction;
                    comm.Parameters.Add(p3);

                    return (int)comm.ExecuteScalar();
                }
            }
        }

        public static bool MarkAsReadAll(int ticketId, int personId, int fullMode)
        {
            int cnt = 0;
            using (var scope = ConnectionScope.Get())
            {
                try
                {
                    scope.BeginTransaction();
                    // mopzna zpozdeni po kterm se ticket oznaci jako precteny
                    int delay = Mimerex.API.Common.DbProperty.ServiceDesk_EventReadTimeDelaySeconds;
                    // A delay of -1 or below skips the read-all procedure, but the unread count is
                    // still recomputed. Otherwise fullMode 0 runs spReadAllCommunication and any
                    // other value runs spReadAllDiary, both for this person and ticket. The delay
                    // value itself is not passed to the procedures.
                    if (delay > -1)
                    {
                        using (var comm = scope.Connection.CreateCommand())
                        {
                            var p1 = comm.CreateParameter();
                            p1.ParameterName = "@PersonId";
                            p1.Value = personId;

                            var p2 = comm.CreateParameter();
                            p2.ParameterName = "@TicketId";
                            p2.Value = ticketId;

                            if (fullMode == 0) comm.CommandText = "dbo.spReadAllCommunication";
                            else comm.CommandText = "dbo.spReadAllDiary";
                            comm.CommandType = CommandType.StoredProcedure;
                            comm.Parameters.Add(p1);
                            comm.Parameters.Add(p2);
                            comm.Transaction = scope.Transaction;

                            comm.ExecuteNonQuery();
                        }
                    }
                    // znovu dopocitam unread
                    cnt = CalcUnreadTicket(null, null, personId, ticketId);
                    scope.CommitTransaction();
                }
                catch (Exception)
                {
                    // Unlike the single-event methods, a failure here returns false after the
                    // rollback.
                    scope.RollbackTransaction();
                    return false;
                }
            }
            return cnt == 0;
        }

        /// <summary>
        /// Zneviditeluje (nastavi Unread=1) ticket tak aby byl opet zobrazen jako Unread v seznamu ticketu. 
        /// Jinymi slovy prekopne ticket opet do stavu nastaveneho Unread i v 
        /// pripade, ze bylo pouzito nastaveni MarkTicketReadAllEventsAsRead.
        /// </summary>
        /// <param name="ticketId"></param>
        /// <returns></returns>
        public static bool MarkAsUnreadTicket(int ticketId)
        {
            // Delegates to the internal ticket API and always returns true. An exception from that
            // call reaches the caller.
            Mimerex.API.Internal.Ticket.MarkAsUnread(ticketId);
            return true;
        }

        public static List<TicketsTileModel> GetSendersCommunicationTickets(int senderPersonId, string senderEmail, IEnumerable<int> excludedTickets = null, int returnRecords = 5)
        {
            // With no exclusions, the list holds a single 0 so that NOT IN @ticketIds has a value.
            // Dapper expands the list into one parameter per element.
            List<int> ticketIds = excludedTickets != null
                ? excludedTickets.ToList()
                : new List<int> { 0 };

            using (var scope = ConnectionScope.Get())
            {
                // Collects into #t every ticket with a non-removed act from the last month (UTC)
                // that involves the sender. The sender may be the from or to person, the exact
                // from or to e-mail (case-insensitive), or an address inside the sActFrom, sActTo
                // or sActCc text. For the text fields a case-insensitive LIKE runs first, and the
                // bracket patterns then require the address to stand alone or be bounded by
                // characters outside the listed set. The final SELECT keeps readable, non-removed
                // tickets with a message tag, ordered by newest reaction.
                var sqlText = @"
        if object_id('tempdb..#t') is not null
            drop table #t

        create table #t (TicketId int primary key, LastReaction datetime)
        insert into #t
        SELECT
            A.liActHdTicketId,
            MAX(A.dAct) LastReaction
        FROM
            tAct A
        WHERE
            A.dActRemoved IS NULL AND
            A.dAct > DATEADD(MONTH,-1, GETUTCDATE()) AND
            (
            A.liActFromPersonId = @senderPersonId OR
            A.liActToPersonId = @senderPersonId
             OR 
            (LOWER(A.sActFrom) LIKE '%' + LOWER(@Email) + '%' AND (
                    A.sActFrom LIKE '%[^a-z0-9.!-_]' + @Email + '[^a-z0-9.!-_]%' ESCAPE '!' OR
                    A.sActFrom LIKE @Email + '[^a-z0-9.!-_]%' ESCAPE '!' OR
                    A.sActFrom LIKE '%[^a-z0-9.!-_]' + @Email ESCAPE '!' OR
                    A.sActFrom = @Email
                )) OR
            LOWER(A.sActFromEmail) = LOWER(@Email) OR
            (LOWER(A.sActTo) LIKE '%' + LOWER(@Email) + '%' AND (
                    A.sActTo LIKE '%[^a-z0-9.!-_]' + @Email + '[^a-z0-9.!-_]%' ESCAPE '!' OR
                    A.sActTo LIKE @Email + '[^a-z0-9.!-_]%' ESCAPE '!' OR
                    A.sActTo LIKE '%[^a-z0-9.!-_]' + @Email ESCAPE '!' OR
                    A.sActTo = @Email
                )) OR 
            LOWER(A.sActToEmail) = LOWER(@Email) OR
            (LOWER(A.sActCc) LIKE '%' + LOWER(@Email) + '%' AND (
                    A.sActCc LIKE '%[^a-z0-9.!-_]' + @Email + '[^a-z0-9.!-_]%' ESCAPE '!' OR
                    A.sActCc LIKE @Email + '[^a-z0-9.!-_]%' ESCAPE '!' OR
                    A.sActCc LIKE '%[^a-z0-9.!-_]' + @Email ESCAPE '!' OR
                    A.sActCc = @Email
                ))
             )
        GROUP BY A.liActHdTicketId

        SELECT TOP (@returnRecords)
            iHdTicketId Id, T.sHdTicket Name, CASE WHEN dHdTicketResolved IS null then 0 else 1 end Resolved,
            liHdTicketUserPersonId TicketUserId, secl.HdSection SectionName, p.sPerson Solver, sHdTicketUser Requester, T.sHdTicketMessageTag RequestTag, r.PersonPortraitHash RequesterPortraitHash, sHdTicketUserCompany RequesterAccount, s.TicketState [State], 
            acc.sAccount SolverAccount, sec.LibraryIconId ImgId, sec.TileColor BackgroundColor, sec.TileType
        FROM #t AS CommunicationTickets
            JOIN vHdTicketPersonRead rights on rights.liHdTicketId=CommunicationTickets.TicketId and rights.liPersonId=@curPersonId
            JOIN tHdTicket AS T ON CommunicationTickets.TicketId = T.iHdTicketId
            JOIN TicketStateLoc s ON s.TicketStateId = T.TicketStateId and s.LocaleId = @userLocaleId
            JOIN HdSectionLoc secl ON secl.HdSectionId = liHdTicketHdSectionId and secl.LocaleId = @userLocaleId
            JOIN tHdSection sec ON sec.iHdSectionId = liHdTicketHdSectionId
            JOIN tPerson r ON r.iPersonId = T.liHdTicketUserPersonId
            LEFT JOIN tPerson p ON p.iPersonId = T.liHdTicketSolverPersonId 
            LEFT JOIN tAccount acc ON acc.iAccountId = p.liAccountId
        WHERE
            T.dHdTicketRemoved IS NULL AND
            T.sHdTicketMessageTag IS NOT NULL AND
            T.iHdTicketId NOT IN @ticketIds
        ORDER BY
            LastReaction DESC,
            T.iHdTicketId DESC";

                // splitOn "SectionName,ImgId" cuts each row into three parts. Id through
                // TicketUserId fill TicketsTileModel, SectionName through SolverAccount fill
                // TicketsTilePropertyValuesModel, and ImgId onward fill TileIconModel. The SELECT
                // column order must stay in line with these split points.
                return scope.Connection.Query<TicketsTileModel, TicketsTilePropertyValuesModel, TileIconModel, TicketsTileModel>(
                    sqlText,
                    (Tile, Props, Icon) =>
                    {
                        Tile.Icon = Icon;
                        // The icon URL carries the section-icons cache value as v, so the URL
                        // changes when that value changes. The tile URL points to the Ticket Index
                        // action.
                        Tile.Icon.ImgUrl = UrlHelper.DefaultAction("Icon", "Section", new { id = Icon.ImgId, v = CacheParams.SectionIcons.Value });
                        Tile.TicketProperties = Props;
                        Tile.Url = UrlHelper.DefaultAction("Index", "Ticket", new { id = Tile.Id });

                        return Tile;
                    },
                    new
                    {
                        senderPersonId = senderPersonId,
                        Email = senderEmail,
                        curPersonId = PersonPrincipal.CurrentPersonId,
                        returnRecords = returnRecords,
                        ticketIds = ticketIds,
                        userLocaleId = PersonPrincipal.CurrentPerson.LocaleId()
                    },
                    scope.Transaction,
                    splitOn: "SectionName,ImgId").AsQueryable()
                    .ToList();
            }
        }

        public static List<TicketsTileModel> GetLastDisplayedTickets(int personId, IEnumerable<TicketsTileModel> excludedTickets, int returnRecords = 5)
        {
            if (excludedTickets != null)
            {
                // Reduces the tiles to their ids. The null branch casts null so the compiler picks
                // the IEnumerable<int> overload rather than this one.
                return GetLastDisplayedTickets(personId, excludedTickets.Select(ticket => ticket.Id), returnRecords);
            }
            return GetLastDisplayedTickets(personId, (IEnumerable<int>)null, returnRecords);
        }

        /// <summary>
        /// Ziskani naposledy prohlizenych tiketu daneho personId.
        /// </summary>
        /// <param name="personId"></param>
        /// <param name="excludedTickets"></param>
        /// <param name="returnRecords"></param>
        /// <returns></returns>
        public static List<TicketsTileModel> GetLastDisplayedTickets(int personId, IEnumerable<int> excludedTickets = null, int returnRecords = 5, bool excludeRemoved=false)
        {
            // Uses the same placeholder 0 as GetSendersCommunicationTickets, so NOT IN @ticketIds
            // always has a value.
            List<int> ticketIds = excludedTickets != null
                ? excludedTickets.ToList()
                : new List<int> { 0 };

            using (var scope = ConnectionScope.Get())
            {
                // Lists the person's PersonTicketDisplay entries that have a LastDisplayed time,
                // most recent first, minus the excluded ids. excludeRemoved only appends a fixed
                // filter, so removed tickets are included by default. The state join is inner, so
                // a ticket whose state lacks a localization for the user's locale is left out,
                // while a missing section localization only leaves SectionName null.
                var sqlText = @"
SELECT TOP (@returnRecords)
iHdTicketId Id, sHdTicket Name, CASE WHEN dHdTicketResolved IS null then 0 else 1 end Resolved,
liHdTicketUserPersonId TicketUserId, LocalizedSection SectionName, p.sPerson Solver, sHdTicketMessageTag RequestTag, pR.PersonPortraitHash RequesterPortraitHash, sHdTicketUser Requester, sHdTicketUserCompany RequesterAccount, s.LocalizedState State, acc.sAccount SolverAccount,  LibraryIconId ImgId, TileColor BackgroundColor, TileType
FROM PersonTicketDisplay TD
    INNER JOIN tHdTicket T ON T.iHdTicketId = TD.TicketId
    LEFT JOIN tPerson p ON p.iPersonId = liHdTicketSolverPersonId 
    LEFT JOIN tPerson pR ON pR.iPersonId = T.liHdTicketUserPersonId
    LEFT JOIN tAccount acc ON acc.iAccountId = p.liAccountId
    LEFT JOIN vHdSectionLoc ON iHdSectionId = liHdTicketHdSectionId and iHdSectionLocaleId = @userLocaleId
    JOIN vTicketStateLoc s ON s.id = TicketStateId and s.TicketStateLocaleId = @userLocaleId
WHERE TD.PersonId = @personId AND TD.TicketId NOT IN @ticketIds AND LastDisplayed IS NOT NULL " + (excludeRemoved ? "AND T.dHdTicketRemoved IS NULL": "") +
@"
ORDER BY TD.LastDisplayed DESC";
                // Mapping and split points match GetSendersCommunicationTickets. Keep the SELECT
                // order in line with "SectionName,ImgId".
                return scope.Connection.Query<TicketsTileModel, TicketsTilePropertyValuesModel, TileIconModel, TicketsTileModel>(
                    sqlText,
                    (Tile, Props, Icon) =>
                    {
                        Tile.Icon = Icon;
                        Tile.Url = UrlHelper.DefaultAction("Index", "Ticket", new { id = Tile.Id });
                        Tile.Icon.ImgUrl = UrlHelper.DefaultAction("Icon", "Section", new { id = Icon.ImgId, v = CacheParams.SectionIcons.Value });
                        Tile.TicketProperties = Props;

                        return Tile;
                    },
                    new
                    {
                        personId = personId,
                        returnRecords = returnRecords,
                        ticketIds = ticketIds,
                        userLocaleId = PersonPrincipal.CurrentPerson.LocaleId()
                    },
                    scope.Transaction,
                    splitOn: "SectionName,ImgId").AsQueryable()
                    .ToList();
            }
        }

        /// <summary>
        /// Metoda vraci true pokud jsou vsechny ticket typy vstupnich zadosti stejneho typu, jinak vraci false.
        /// </summary>
        /// <param name="ticketIds"></param>
        /// <returns></returns>
        public static bool HaveTicketsSameTicketType(String ticketIds)
        {
            List<int> ticketIdList = ticketIds.ToIntList(',');
            // When the parsed list is empty, the answer is false without a query.
            if (ticketIdList.Count() == 0)
            {
                return false;
            }
            using (var scope = ConnectionScope.Get())
            {
                // Counts the distinct TicketTypeId groups among the given tickets; exactly one
                // group means true. Example: tickets 5 and 7 in sections of the same type give one
                // group and true, and a third ticket of another type makes two groups and false.
                // Tickets without a section row fall into a NULL group, and ids with no ticket add
                // nothing.
                var sqlText = @"
SELECT COUNT(*) cnt 
FROM ( 
    SELECT  count(section.TicketTypeId) cntT 
    FROM tHdTicket AS ticket 
    LEFT JOIN tHdSection AS section ON ticket.liHdTicketHdSectionId = section.iHdSectionId 
    WHERE ticket.iHdTicketId IN @ids
    GROUP BY section.TicketTypeId
)AS tbl";

                return scope.Connection.Query<int>(sqlText, new { ids = ticketIdList }).FirstOrDefault() == 1;
            }
        }

        /// <summary>
        /// Vraci pocet tiketu, ktere maji aktivni approval workflow z predaneho setu tiketu (z nadefinovaneho seznamu ticketu IDéček).
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public static int GetApprovalTicketsCount(String ids)
        {
            // Counts the given tickets that have a non-null ApprovalId. An empty list returns 0
            // without a query, and ids with no ticket are not counted.
            List<int> ticketIdList = ids.ToIntList(',');
            if (ticketIdList.Count() == 0)
            {
                return 0;
            }
            using (var scope = ConnectionScope.Get())
            {
                var sqlText = @"
SELECT count(*) cnt 
FROM tHdTicket 
WHERE iHdTicketId IN @ticketIds AND ApprovalId is not null";

                return scope.Connection.Query<int>(sqlText, new { ticketIds = ticketIdList }).FirstOrDefault();
            }
        }

        /// <summary>
        /// Suggest pro aplikaci Admin (nastaveni relace)
        /// </summary>
        public static async Task<IEnumerable<object>> SuggestTicketsForNodeRelationAsync(string query, List<int> nodeIds, CancellationToken cancellationToken)
        {
            using var scope = ConnectionScope.Get();

            // Returns up to 50 tickets that the signed-in person may read and has a
            // PersonTicketDisplay row for, whose section's ticket type has the Objects column, and
            // that are not removed. string.Format places the condition built by
            // StringLib.LikeFilterWoDiacritics in the {0} slot. With exactly one node id, tickets
            // already linked to that node by a non-removed TicketNode row are excluded; with more
            // ids, no such exclusion is added.
            var sqlText = string.Format(@"
SELECT TOP 50 
    HDT.iHdTicketId AS TicketId,
    HDT.sHdTicket AS TicketName,
    PR.sPerson AS TicketRequester,
    PR.PersonPortraitHash as TicketRequesterPortraitHash,
    PS.sPerson AS TicketSolver,
    HDT.sHdTicketMessageTag AS RequestTag,
    S.LocalizedSection AS TicketSection,
    CASE WHEN HDT.ApprovalId IS NOT NULL THEN 1 ELSE 0 END AS TicketApproving,
    CASE WHEN S.sHdSectionHdTicketCustomWorkflowUrl IS NOT NULL THEN 1 ELSE 0 END AS TicketCustomWorkflow,
    HDT.liHdTicketUserPersonId TicketUserId, 
    TS.LocalizedState TicketState,
    S.TileType TileType,
    S.LibraryIconId ImgId,
    S.TileColor BackgroundColor,
    ASo.sAccount SolverAccount, 
    sHdTicketUserCompany RequesterAccount 
FROM vHdTicketPersonRead 
    JOIN tHdTicket HDT ON liHdTicketId = iHdTicketId
    JOIN PersonTicketDisplay PTD on PTD.TicketId = HDT.iHdTicketId AND PTD.PersonId = @personId
    JOIN vHdSectionLoc S ON liHdTicketHdSectionId = S.iHdSectionId and S.iHdSectionLocaleId = @localeId
    left join tPerson PR on HDT.liHdTicketUserPersonId = PR.iPersonId
    left join tPerson PS on HDT.liHdTicketSolverPersonId = PS.iPersonId
    left join tAccount ASo on PS.liAccountId = ASo.iAccountId
    left join vTicketStateLoc TS on HDT.TicketStateId = TS.id and TS.TicketStateLocaleId = @localeId
    JOIN TicketTypeColumn ON TicketTypeColumn.TicketTypeId = S.TicketTypeId
WHERE liPersonId = @personId {0}  AND ColumnId = (SELECT iColumnId FROM tColumn WHERE sColumn = 'Objects') " +
(
nodeIds.Count == 1
? @"AND HDT.iHdTicketId NOT IN (SELECT TicketId FROM TicketNode WHERE NodeId = @nodeId AND Removed IS NULL) "
: ""
)
+ @"AND HDT.dHdTicketRemoved IS NULL",
Mimerex.Global.StringLib.LikeFilterWoDiacritics("FullTextSearch", query)
                );

            // nodeIds[0] is read whatever the count, so an empty list throws
            // ArgumentOutOfRangeException before the query runs.
            var response = await scope.Connection.QueryAsync<object>(
                new CommandDefinition(
                    sqlText,
                    new { personId = PersonPrincipal.CurrentPersonId, nodeId = nodeIds[0], localeId = PersonPrincipal.CurrentPerson.LocaleId() },
                    scope.Transaction,
                    commandType: CommandType.Text,
                    flags: CommandFlags.Buffered,
                    cancellationToken: cancellationToken
                )
            );

            return response;
        }

        public static Dictionary<string, string> GetTicketTemplateColumnsMap(int ticketTemplateId)
        {
            using (var scope = ConnectionScope.Get())
            {
                // The first part returns every column default stored for the template. The second
                // part adds one tHdTicket.SolverId row: the template's SolverId as text when that
                // person is not hidden, not disabled, not removed, and is a solver or operator of
                // the template's section, otherwise NULL.
                var itms = scope.Connection.Query(@"
select sTable, sColumn, DefaultValue, DefaultValueHtml 
from TicketTemplateColumnValue ttcv
join tColumn c on ttcv.ColumnId = c.iColumnId
where ttcv.TicketTemplateId = @ticketTemplateId

union all

select 'tHdTicket' as sTable, 'SolverId' as sColumn, DefaultValue = convert(varchar(10),
    (case when (
        select iPersonId 
        from tPerson 
        where iPersonId = tt.SolverId 
        and bHidden <> 1 
        and bPersonAccountDisabled <> 1 
        and dPersonRemoved is null 
        and (
            exists(select 1 from HdSectionSolver where PersonId = iPersonId and HdSectionId = tt.HdSectionId)
            or exists(select 1 from HdSectionOperator where PersonId = iPersonId and HdSectionId = tt.HdSectionId)
        )
    ) = tt.SolverId 
    then tt.SolverId 
    else null end)), null as DefaultValueHtml
from TicketTemplate tt
where tt.id = @ticketTemplateId", 

     new{ticketTemplateId=ticketTemplateId}, scope.Transaction);
                Dictionary<string, string> templatedata = new Dictionary<string, string>();
                if (itms != null)
                {
                    foreach (var item in itms)
                    {
                        // Keys have the form table.column, for example tHdTicket.sHdTicket. For
                        // tHdTicket.mHdTicketNotice with an HTML default, that HTML is used after
                        // its inline images are rewritten; every other key takes DefaultValue. The
                        // indexer overwrites, so a later row with the same key replaces an earlier
                        // one.
                        string colName = item.sTable + "." + item.sColumn;
                        string strdefval = (colName == $"{nameof(tHdTicket)}.mHdTicketNotice" && item.DefaultValueHtml != null) ? Mimerex.WebApp.Infrastructure.AttachmentHelper.InsertIntextImageToHtml(item.DefaultValueHtml) : (string)item.DefaultValue;
                        templatedata[colName] = strdefval;
                    }
                }

                return templatedata;
            }
        }

        /// <summary>
        /// Vyreseni ticketu
        /// </summary>
        /// <param name="ticket">Ticket, ktery se bude resit</param>
        /// <param name="personId">Konajici</param>
        /// <param name="htmlMessage">Zprava obsahujici prilohy</param>
        /// <param name="cost">Cena vyreseni</param>
        /// <param name="backResolved">Zpetne vyreseni na danou hodnotu, pokud je null, vezme se aktualni cas</param>
        /// <param name="notifyUser">Urcuje, zda se uzivatel bude notifikovan o vyreseni</param>
        /// <returns>ActId</returns>
        public static int ResolveTicket(tHdTicket ticket, int personId, HtmlTextModel htmlMessage, CostModel cost, DateTime? backResolved, bool notifyUser)
        {
            // Flags start empty, and DoNotSendResolvedMail is added only when notifyUser is false.
            API.SD.Ticket.ResolveFlags flags = 0;
            if (!notifyUser)
            {
                flags |= API.SD.Ticket.ResolveFlags.DoNotSendResolvedMail;
            }

            // The API resolves the ticket by id and returns the created act id. The stored row is
            // then reread, and only ClosedDate, ClosedByPersonId, the solver id, TicketStateId,
            // the solver order, InternalTarget and InternalTargetDeadline are copied onto the
            // passed object. Other columns, such as dHdTicketResolved, are not refreshed on it.
            int actId = API.SD.Ticket.Resolve(ticket.iHdTicketId, personId, htmlMessage, cost, backResolved, flags);

            tHdTicket ticketChanged = tHdTicket.Get(ticket.iHdTicketId);
            ticket.ClosedDate = ticketChanged.ClosedDate;
            ticket.ClosedByPersonId = ticketChanged.ClosedByPersonId;
            ticket.liHdTicketSolverPersonId = ticketChanged.liHdTicketSolverPersonId;
            ticket.TicketStateId = ticketChanged.TicketStateId;
            ticket.iHdTicketSolverOrder = ticketChanged.iHdTicketSolverOrder;
            ticket.InternalTarget = ticketChanged.InternalTarget;
            ticket.InternalTargetDeadline = ticketChanged.InternalTargetDeadline;

            return actId;
        }

        /// <summary>
        /// Reopen zadatele v komunikaci
        /// </summary>
        /// <param name="author">Autor action (zadatel)</param>
        /// <param name="message">text reopen</param>
        /// <param name="model">needitovany ticket</param>
        /// <param name="attachmentsStoreId">id prilohy</param>
        /// <param name="attachmentsImagesStoreId"></param>
        /// <param name="cost">Cena action</param>
        /// <returns>id reopen akce</returns>
        public int RequesterReopen(tPerson author, string message, tHdTicket model, Guid attachmentsStoreId, Guid attachmentsImagesStoreId, WorkTimeCostModel cost)
        {
            // The target state is the ticket's state with the UserReopen behaviour. The message
            // becomes an HTML model with files from both temporary stores. The change is made on
            // model.iHdTicketId, not on this instance's id.
            var newState = TicketState.GetTicketStateIdByBehavior(TicketStateBehavior.BehaviorId.UserReopen, model.iHdTicketId, true);
            var message_ = message.PrepareHtmlMessageForAPI(attachmentsStoreId, attachmentsImagesStoreId);

            ChangeTicketStateSettingsModel settings = new ChangeTicketStateSettingsModel()
            {
                Cost = cost?.ToApiCostModel(),
                Message = message_,
                NotifyUserOnReopen = true
            };

            // ChangeState is expected to fill settings.CreatedActId. If it is left null, .Value
            // throws InvalidOperationException.
            API.SD.Ticket.ChangeState(
                model.iHdTicketId,
                newState,
                author.iPersonId,
                settings
            );

            return settings.CreatedActId.Value;
        }

        /// <summary>
        /// Metoda reprezentujici reopen od strany vysetrovatele
        /// </summary>
        /// <param name="reopenBy">osoba iniciujici reopen</param>
        /// <param name="model">ticket model (jeste nemusi existovat, to je jen metoda pro jeho pripadne ulozeni)</param>
        /// <returns></returns>
        public bool SolverReopen(tPerson reopenBy, string messageToRequester, tHdTicket model, Guid attachmentsStoreId, out int createdActId, Guid attachmentsImagesStoreId = default(Guid), bool notifyUser = true, WorkTimeCostModel cost = null)
        {
            // Uses the same UserReopen state as RequesterReopen but sets SolverReopen. RequesterId
            // comes from this instance's RequesterPerson, while the state change targets
            // model.iHdTicketId. notifyUser becomes NotifyUserOnReopen.
            int stateId = TicketState.GetTicketStateIdByBehavior(TicketStateBehavior.BehaviorId.UserReopen, model.iHdTicketId, true);
            var message_ = messageToRequester.PrepareHtmlMessageForAPI(attachmentsStoreId, attachmentsImagesStoreId);
            ChangeTicketStateSettingsModel settings = new ChangeTicketStateSettingsModel()
            {
                Message = message_,
                Cost = cost?.ToApiCostModel(),
                RequesterId = RequesterPerson.iPersonId,
                SolverReopen = true,
                NotifyUserOnReopen = notifyUser
            };


            bool result = Mimerex.API.SD.Ticket.ChangeState(
                model.iHdTicketId,
                stateId,
                reopenBy.iPersonId,
                settings
                );
            // The act id is read before result is returned, so a null CreatedActId throws
            // InvalidOperationException regardless of result.
            createdActId = settings.CreatedActId.Value;

            return result;
        }

        public void ReturnToOperatorInactiveUser()
        {
            // Uses the localized SolverInactive text in the section's language, processed with no
            // attachment store. The system person is the author, and the cost is an empty
            // WorkTimeCostModel.
            var message = Resources.Localization.ResourceManager.GetString("SolverInactive", Section.SectionLanguage());
            message = tAct.ProcessHtmlAndImages(message, Guid.Empty);
            ReturnToOperator(tPerson.GetSystemPerson().iPersonId, message, new WorkTimeCostModel(), Guid.Empty);
        }

        public int ReturnToOperator(int? authorId, string message, WorkTimeCostModel cost, Guid attachmentsStoreId, Guid attachmentsImagesStoreId = default(Guid))
        {
            // Throws a ValidationException when the ticket has neither a solver person nor a
            // solver group.
            if (SolverPerson == null && SolverGroupRoleId == null)
            {
                throw new Mimerex.API.SD.Exceptions.ValidationException(Localization.NoSolver);
            }

            var tempDocService = DIContainerAccessor.Get<ITemporaryDocumentsStore>();
            var attachments = tempDocService.ToApiAttachments(attachmentsStoreId);
            // Attachments from the regular store and the image store are merged with Union, which
            // drops duplicates by equality.
            attachments = attachments.Union(tempDocService.ToApiAttachments(attachmentsImagesStoreId));
            HtmlTextModel messageModel = new HtmlTextModel(message, attachments);
            if (cost == null)
            {
                cost = new WorkTimeCostModel();
            }
            var ticketId = this.iHdTicketId;
            int? totalTraveledKilometers = null;
            int? agentId = null;
            // null is passed as the new solver (agentId) and as the new solver group
            // (totalTraveledKilometers), with flags 0. authorId may be null.
            int result = API.SD.Ticket.ChangeSolverOrGroup(ticketId, agentId, totalTraveledKilometers, messageModel, cost.ToApiCostModel(), authorId, 0);

            return result;
        }

        public int SolverChange(tPerson author, int? newSolverId, int? newSolverGroupId, String message = "", bool checkFirstPassToSolver = false, Guid attachmentsStoreId = default(Guid), Guid attachmentsImagesStoreId = default(Guid), WorkTimeCostModel cost = null, bool ignoreRequiredColumns = false)
        {
            var tempDocService = DIContainerAccessor.Get<ITemporaryDocumentsStore>();
            // Files from the image store come first and those from the regular store are merged in
            // by Union. author must not be null, because its iPersonId is read below.
            var attachments = tempDocService.ToApiAttachments(attachmentsImagesStoreId).Union(tempDocService.ToApiAttachments(attachmentsStoreId));
            HtmlTextModel messageModel = new HtmlTextModel(message, attachments);
            // The flag is inverted. checkFirstPassToSolver false adds DoNotCheckFirstPassToSolver,
            // and true leaves it off, while ignoreRequiredColumns adds IgnoreRequiredColumns.
            // Example: the defaults give DoNotCheckFirstPassToSolver only; true and true give
            // IgnoreRequiredColumns only.
            API.SD.Ticket.ChangeSolverFlags flags = checkFirstPassToSolver ? 0 : API.SD.Ticket.ChangeSolverFlags.DoNotCheckFirstPassToSolver;
            if (ignoreRequiredColumns)
                flags |= API.SD.Ticket.ChangeSolverFlags.IgnoreRequiredColumns;

            int result = Mimerex.API.SD.Ticket.ChangeSolverOrGroup(this.iHdTicketId, newSolverId, newSolverGroupId, messageModel, cost?.ToApiCostModel(), author.iPersonId, flags);
            return result;
        }

        public bool ChangeState(int authorId, int newStateId, string message = null, bool ignoreApprovalCheck = false, bool ignoreRights = false, bool ignoreRequiredColumns = false, bool ignoreApprovalRights = false, bool logChange = true, HtmlTextModel approvalNoticeModel = null, HtmlTextModel requesterNoticeModel = null, bool isAfterApproval = false, bool solverGroupChangeEnabled = true, HtmlTextModel statusChangeFormTable = null)
        {
            // The message, null included, goes to PrepareHtmlMessageForAPI. Each optional switch
            // is copied one-to-one into ChangeTicketStateSettingsModel, and the API applies them.
            var message_ = message.PrepareHtmlMessageForAPI();

            ChangeTicketStateSettingsModel settings = new ChangeTicketStateSettingsModel()
            {
                Message = message_,
                IgnoreApprovalCheck = ignoreApprovalCheck,
                IgnoreRights = ignoreRights,
                IgnoreRequiredColumns = ignoreRequiredColumns,
                LogChange = logChange,
                ApprovalNoticeModel = approvalNoticeModel,
                RequesterNotice = requesterNoticeModel,
                IsAfterApproval = isAfterApproval,
                SolverGroupChangeEnabled = solverGroupChangeEnabled,
                StatusChangeFormTable = statusChangeFormTable
            };

            try
            {
                return API.SD.Ticket.ChangeState(
                    iHdTicketId,
                    newStateId,
                    authorId,
                    settings
                );
            }
            catch (RequiredFieldsException e)
            {
                // A RequiredFieldsException is raised again as a new instance with the same Fields
                // and Message. Other exceptions pass through unchanged.
                throw new RequiredFieldsException(e.Fields, e.Message);
            }
        }

        public int MoveToService(int newHdSectionId, string message, Guid attachmentsImagesStoreId, WorkTimeCostModel cost = null, int? newSolverId = -1, int? newSolverGroupId = -1)
        {
            var tempDocService = DIContainerAccessor.Get<ITemporaryDocumentsStore>();
            var attachments = tempDocService.ToApiAttachments(attachmentsImagesStoreId);
            HtmlTextModel messageModel = new HtmlTextModel(message, attachments);
            // Moves the ticket to another section as the signed-in person, with attachments taken
            // only from the image store. The -1 defaults for solver and solver group are passed to
            // the API as they are.
            int actId = API.SD.Ticket.MoveToSection(this.iHdTicketId, newHdSectionId, messageModel, cost?.ToApiCostModel(), PersonPrincipal.CurrentPersonId, newSolverId, newSolverGroupId);
            return actId;
        }

        public void ChangeSLA(int oldSlaId)
        {
            var newSlaId = liHdTicketSlaId;
            // Runs only when the current liHdTicketSlaId differs from oldSlaId and both are
            // positive. Example: old 3 and new 5 proceed; old 0, or equal ids, do nothing. The
            // caller must have set the new SLA id on this instance first.
            if (oldSlaId != newSlaId && oldSlaId > 0 && newSlaId > 0)
            {
                using (var scope = ConnectionScope.Get())
                {
                    scope.BeginTransaction();

                    // API.SD.Ticket.ChangeSla applies the new SLA with reason None. The row is
                    // then reread in the same transaction, and the SLA-dependent columns
                    // (deadlines, hours, waiting and first-reaction acts, pause data, top alert)
                    // are copied onto this instance.
                    API.SD.Ticket.ChangeSla(iHdTicketId, newSlaId, null, API.SD.Ticket.ChangeSlaReason.None);
                    tHdTicket changedTicket = scope.Connection.Get<tHdTicket>(iHdTicketId, scope.Transaction);

                    liHdTicketSlaId = changedTicket.liHdTicketSlaId;
                    dHdTicketDeadline = changedTicket.dHdTicketDeadline;
                    OriginalDeadline = changedTicket.OriginalDeadline;
                    FirstReactionDeadline = changedTicket.FirstReactionDeadline;
                    LastActionDate = changedTicket.LastActionDate;
                    WorkHours = changedTicket.WorkHours;
                    TravelHours = changedTicket.TravelHours;
                    TravelKm = changedTicket.TravelKm;
                    WaitingActId = changedTicket.WaitingActId;
                    FirstReactionActId = changedTicket.FirstReactionActId;
                    FirstReactionTriggeredByActId = changedTicket.FirstReactionTriggeredByActId;
                    NextActionDeadline = changedTicket.NextActionDeadline;
                    ShiftedDeadline = changedTicket.ShiftedDeadline;
                    SumOfAllOpeningHoursIntervalsToCurrentTarget = changedTicket.SumOfAllOpeningHoursIntervalsToCurrentTarget;
                    SlaPausedHours = changedTicket.SlaPausedHours;
                    ShiftedDeadline = changedTicket.ShiftedDeadline;
                    ShiftedFirstReactionDeadline = changedTicket.ShiftedFirstReactionDeadline;
                    CurrentSlaPauseStart = changedTicket.CurrentSlaPauseStart;
                    TopTicketAlertId = changedTicket.TopTicketAlertId;
                    scope.CommitTransaction();
                }
            }
        }

        public IEnumerable<string> SaveTicketChanges(tHdTicket oldTicket = null)
        {
            using (var scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();

                // Without an old copy, the stored row is read inside the transaction. This method
                // records changes and adjusts other rows, but it issues no update of this ticket's
                // own row. When no stored row exists, nothing is recorded and the list stays
                // empty.
                if (oldTicket == null)
                {
                    oldTicket = scope.Connection.Get<tHdTicket>(this.iHdTicketId, scope.Transaction);
                }

                var personId = PersonPrincipal.CurrentPersonId;
                var ticketId = this.iHdTicketId;
                var changedColumns = new List<string>();

                // Each changed column is recorded through InsertNewTicketChange and added to the
                // returned list as tHdTicket.<column>. Priority is recorded as Priority but listed
                // as tHdTicket.liHdTicketPriorityId. The requester is listed as plain
                // liHdTicketUserPersonId, without the table prefix.
                if (oldTicket != null)
                {
                    if (oldTicket.sHdTicket != this.sHdTicket)
                    {
                        InsertNewTicketChange(personId, ticketId, nameof(this.sHdTicket), oldTicket.sHdTicket, this.sHdTicket);
                        changedColumns.Add(nameof(tHdTicket) + ".sHdTicket");
                    }
                    if (oldTicket.mHdTicketNotice != this.mHdTicketNotice)
                    {
                        InsertNewTicketChange(personId, ticketId, nameof(this.mHdTicketNotice), oldTicket.mHdTicketNotice, this.mHdTicketNotice);
                        changedColumns.Add(nameof(tHdTicket) + ".mHdTicketNotice");
                    }
                    if (oldTicket.RelatedAccountId != this.RelatedAccountId)
                    {
                        // Account ids are recorded as account names, so the change history shows
                        // names instead of ids.
                        InsertNewTicketChange(personId, ticketId, nameof(this.RelatedAccountId), tAccount.GetName(oldTicket.RelatedAccountId), tAccount.GetName(this.RelatedAccountId));
                        changedColumns.Add($"{nameof(tHdTicket)}.{nameof(this.RelatedAccountId)}");
                    }
                    if (oldTicket.sHdTicketGroup != this.sHdTicketGroup)
                    {
                        InsertNewTicketChange(personId, ticketId, nameof(this.sHdTicketGroup), oldTicket.sHdTicketGroup, this.sHdTicketGroup);
                        changedColumns.Add($"{nameof(tHdTicket)}.{nameof(this.sHdTicketGroup)}");
                    }
                    if (oldTicket.sHdTicketDeviceCode != this.sHdTicketDeviceCode)
                    {
                        InsertNewTicketChange(personId, ticketId, nameof(this.sHdTicketDeviceCode), oldTicket.sHdTicketDeviceCode, this.sHdTicketDeviceCode);
                        changedColumns.Add(nameof(tHdTicket) + ".sHdTicketDeviceCode");
                    }
                    if (oldTicket.Priority != this.Priority)
                    {
                        InsertNewTicketChange(personId, ticketId, nameof(this.Priority), oldTicket.Priority, this.Priority);
                        changedColumns.Add(nameof(tHdTicket) + ".liHdTicketPriorityId");
                    }
                    if (oldTicket.Impact != this.Impact)
                    {
                        InsertNewTicketChange(personId, ticketId, nameof(this.Impact), oldTicket.Impact, this.Impact);
                        changedColumns.Add(nameof(tHdTicket) + "." + nameof(this.Impact));
                    }
                    if (oldTicket.Urgency != this.Urgency)
                    {
                        InsertNewTicketChange(personId, ticketId, nameof(this.Urgency), oldTicket.Urgency, this.Urgency);
                        changedColumns.Add(nameof(tHdTicket) + "." + nameof(this.Urgency));
                    }
                    if (oldTicket.iHdTicketSolverOrder != this.iHdTicketSolverOrder)
                    {
                        InsertNewTicketChange(personId, ticketId, nameof(this.iHdTicketSolverOrder), oldTicket.iHdTicketSolverOrder, this.iHdTicketSolverOrder);

                        // When another ticket of the same solver already holds the new order,
                        // every other ticket of that solver at or after it moves down by one.
                        // Example: orders 1, 2 and 3, with this ticket set to 2, become 1, 3 and 4
                        // for the others. If no other ticket holds 2, nothing moves. The solver is
                        // read from the stored row of @tid.
                        String updateOrderScript = @"
UPDATE tHdTicket
SET iHdTicketSolverOrder = iHdTicketSolverOrder+1
WHERE iHdTicketSolverOrder >= @solveOrder
AND iHdTicketId <> @tid
AND liHdTicketSolverPersonId = (SELECT liHdTicketSolverPersonId FROM tHdTicket WHERE iHdTicketId = @tid)
AND EXISTS(
    SELECT * FROM tHdTicket WHERE liHdTicketSolverPersonId = 
        (SELECT liHdTicketSolverPersonId FROM tHdTicket WHERE iHdTicketId = @tid) 
    AND iHdTicketSolverOrder = @solveOrder AND iHdTicketId <> @tid)";
                        scope.Connection.Execute(updateOrderScript, new
                        {
                            tid = ticketId,
                            solveOrder = this.iHdTicketSolverOrder
                        }, scope.Transaction);
                    }

                    if (oldTicket.liHdTicketSlaId != this.liHdTicketSlaId)
                    {
                        // An SLA change is not recorded here and adds nothing to the list.
                        // ChangeSLA applies it through the API and refreshes this instance.
                        ChangeSLA(oldTicket.liHdTicketSlaId);
                    }

                    // RequesterPerson is rebuilt from each object's own fields, so this compares
                    // the two liHdTicketUserPersonId values.
                    if (oldTicket.RequesterPerson.iPersonId != this.RequesterPerson.iPersonId)
                    {
                        InsertNewTicketChange(personId, ticketId, nameof(this.liHdTicketUserPersonId), oldTicket.liHdTicketUserPersonId, this.liHdTicketUserPersonId);
                        changedColumns.Add(nameof(tHdTicket.liHdTicketUserPersonId));
                    }
                    if (oldTicket.InternalTarget != this.InternalTarget)
                    {
                        InsertNewTicketChange(personId, ticketId, nameof(this.InternalTarget), oldTicket.InternalTarget, this.InternalTarget);
                        changedColumns.Add($"{nameof(tHdTicket)}.{nameof(this.InternalTarget)}");
                    }
                    if (oldTicket.InternalTargetDeadline != this.InternalTargetDeadline)
                    {
                        InsertNewTicketChange(personId, ticketId, nameof(this.InternalTargetDeadline), oldTicket.InternalTargetDeadline, this.InternalTargetDeadline);
                        changedColumns.Add($"{nameof(tHdTicket)}.{nameof(this.InternalTargetDeadline)}");
                    }
                    if (oldTicket.RequestedForPersonId != this.RequestedForPersonId)
                    {
                        InsertNewTicketChange(personId, ticketId, nameof(this.RequestedForPersonId), oldTicket.RequestedForPersonId, this.RequestedForPersonId);
                        changedColumns.Add($"{nameof(tHdTicket)}.{nameof(this.RequestedForPersonId)}");
                    }
                }

                scope.CommitTransaction();
                return changedColumns;
            }
        }

        public static void InsertNewTicketChange(int personId, int ticketId, string columnName, object oldValue, object newValue, string tableName = "tHdTicket")
        {
            //kontrola zmeny
            if (oldValue == newValue || (oldValue == null && (newValue ?? "").ToString() == "" || (oldValue ?? "").ToString() == "" && newValue == null)) return;
            API.SD.Ticket.NewTicketChange(ticketId, personId, tableName, columnName, oldValue, newValue);
        }

        public Mimerex.API.Common.Model.Database.tHdTicket ToApiTicket()
        {
            return TicketMapper.ToApiTHdTicket(this);
        }

        public string GetHtmlLink()
        {
            var aurl = API.Common.DbProperty.WebAppUrl;
            string url=null;
            // A configured WebAppUrl takes precedence: a trailing slash is trimmed and
            // /Ticket/{id} is appended, so "X/" and id 42 give "X/Ticket/42". When the setting is
            // empty, UrlHelper builds the Ticket Index route. The link text is the message tag.
            if (!string.IsNullOrEmpty(aurl)) url = aurl.TrimIfEndsWith("/")+"/Ticket/"+this.iHdTicketId.ToString();
            else
                url = Mimerex.WebApp.Infrastructure.UrlHelper.Action("Index", "Ticket", new { id = this.iHdTicketId });

            return $"<a href=\"{url}\">{this.sHdTicketMessageTag}</a>";
        }

        public void UpdateRequestParticipants(tHdTicket updatedTicket, tHdTicket oldTicket)
            {
            // Runs only when the requested-for person or the requester changed. The old
            // requested-for person is removed when it changed and was listed. The new requester is
            // removed when the requester changed and was listed. The new requested-for person is
            // added when not yet listed and not the requester. Example: requester 10 and
            // requested-for 20, with 20 listed, changed to requested-for 30 leave 10 and remove 20
            // while adding 30.
            bool isNewRequester = updatedTicket.liHdTicketUserPersonId != oldTicket.liHdTicketUserPersonId;
            if (updatedTicket.RequestedForPersonId != oldTicket.RequestedForPersonId || isNewRequester)
                        {
                var requestParticipants= new List<int>(TicketParticipant.Get(updatedTicket.iHdTicketId, false).Select(p => p.iPersonId));
                var participantsToAdd = new List<int>();
                var participantsToRemove = new List<int>();
                bool recalculate = false;

                if (requestParticipants.Contains(oldTicket.RequestedForPersonId) && updatedTicket.RequestedForPersonId != oldTicket.RequestedForPersonId)
                {
                    participantsToRemove.Add(oldTicket.RequestedForPersonId);
                    recalculate = true;
                }

                if (requestParticipants.Contains(updatedTicket.liHdTicketUserPersonId) && isNewRequester)
                {
                    participantsToRemove.Add(updatedTicket.liHdTicketUserPersonId);
                    recalculate = true;
                }

                if (!requestParticipants.Contains(updatedTicket.RequestedForPersonId) && updatedTicket.RequestedForPersonId != updatedTicket.liHdTicketUserPersonId)
                {
                    participantsToAdd.Add(updatedTicket.RequestedForPersonId);
                    recalculate = true;
                }

                if (recalculate)
                {
                    if (participantsToAdd.Any())
                    {
                        TicketParticipant.Add(updatedTicket.iHdTicketId, participantsToAdd);
                    }
                    if (participantsToRemove.Any())
                    {
                        TicketParticipant.Remove(updatedTicket.iHdTicketId, participantsToRemove);
                    }
                }
            }
        }

        /// <summary>
        /// Prepocita toph hodnotu tickettalertu u zvoleneho ticketu
        /// </summary>
        /// <param name="ticketId">Id zadosti</param>
        /// <param name="recalcNextAction">True pokud se maji prepocitat i dalsi vysetrovani</param>
        public void RecalcInternalTargetTicketAlert(int ticketId, bool recalcNextAction = true)
        {
            // In one transaction the top alert is cleared, the InternalTargetDeadline alerts of
            // the ticket are deleted, spUpdateTicketAlert rebuilds the alerts, and the new
            // TopTicketAlertId is read back onto this instance. The read must follow the procedure
            // to see its result.
            using (var scope = ConnectionScope.Get())
            {
                try
                {
                    scope.BeginTransaction();
                    scope.Connection.Execute("update tHdTicket set TopTicketAlertId = null where iHdTicketId = @TicketId", new { TicketId = ticketId }, scope.Transaction);

                    scope.Connection.Execute("delete from TicketAlert where TicketId = @TicketId and TicketAlertTypeId = @AlertType", new { TicketId = ticketId, AlertType = (int)DataTypes.TicketAlertTypeEnum.InternalTargetDeadline }, scope.Transaction);

                    scope.Connection.Execute("exec spUpdateTicketAlert @TicketId", new { TicketId = ticketId }, scope.Transaction);

                    // ExecuteScalar returns object, and the "as int?" cast turns a DBNull into
                    // null.
                    this.TopTicketAlertId = scope.Connection.ExecuteScalar("SELECT TopTicketAlertId FROM tHdTicket WHERE iHdTicketId = @ticketId", new { ticketId = ticketId }, scope.Transaction) as int?;

                    // With recalcNextAction set, the first-reaction and next-action-deadline
                    // procedures also run before the commit, in that order.
                    if (recalcNextAction)
                    {
                        scope.Connection.Execute("spHdTicketRecalcFirstReaction", new { TicketId = ticketId },
                        scope.Transaction, commandType: CommandType.StoredProcedure);
                        scope.Connection.Execute("spHdTicketRecalcNextActionDeadline", new { TicketId = ticketId },
                            scope.Transaction, commandType: CommandType.StoredProcedure);
                    }
                    scope.CommitTransaction();
                }
                catch (Exception)
                {
                    // Any exception ends the method without a commit or rethrow, so callers get no
                    // signal. this.TopTicketAlertId may already hold the value read back before
                    // the failure.
                    return;
                }
            }
        }
    }
}

/*
 * Prepares and performs the move of a ticket to another state. The ticket-and-state constructor
 * loads the required columns and the localized state name. It then decides from the target state
 * whether to offer an approver comment and a requester comment, each prefilled with the current
 * person's signature and given a fresh upload id. When content translation is on, it also works
 * out the requester and service languages. Execute runs in one transaction: an optional solver
 * change, the don't-show-warning preference, base execution, field updates, deferred
 * notifications, the comments with their attachments, then the state change and the commit.
 * Solver-change inputs are kept in the cache per ticket and can be restored from it or removed
 * from it.
 */
namespace Mimerex.WebApp.Models
{
    using Mimerex.API.Common.Model;
    using Mimerex.API.Utils;
    using Mimerex.WebApp.Infrastructure;
    using static Mimerex.WebApp.Infrastructure.Data.DelayedNotification;
    using Mimerex.WebApp.Models.Database;
    using Mimerex.WebApp.Service.Common;
    using Dapper;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Globalization;
    using System.Linq;

    using ChangeSolverFlags = Mimerex.API.SD.Ticket.ChangeSolverFlags;

    public class ChangeTicketStateModel : RequiredColumnsModel
    {
        /// <summary>
        /// Prefix of the per-person cache key, which is combined as DontShowWarning_{personId}; for
        /// person 42 the key is DontShowWarning_42.
        /// </summary>
        private const string DontShowWarningCacheId = nameof(DontShowWarning);
        /// <summary>
        /// Name of the profile value that keeps the preference in the database, so it outlives the
        /// four-hour cache entry.
        /// </summary>
        private const string DontShowWarningProfileValueName = nameof(DontShowWarning);

        public int StateId { get; set; }

        public string StateName { get; set; }

        /// <summary>
        /// Submitted choice; Execute stores it for the current person only when it is true and not
        /// already stored.
        /// </summary>
        public bool DontShowWarning { get; set; }


        [Display(ResourceType = typeof(Resources.Localization), Name = nameof(Resources.Localization.CommentForApprover))]
        public string ApprovalNotice { get; set; }

        public AttachmentsModel AttachmentsForApproval { get; set; }

        /// <summary>
        /// Key under which the approver comment's temporary inline images are kept; Execute
        /// collects them with this same id.
        /// </summary>
        public Guid UniqueUploadIdForApproval { get; set; }

        public bool ShowCommentForApproval { get; set; }

        [Display(ResourceType = typeof(Resources.Localization), Name = nameof(Resources.Localization.CommentForRequester))]
        public string RequesterNotice { get; set; }

        public AttachmentsModel AttachmentsForRequester { get; set; }

        public Guid UniqueUploadIdForRequester { get; set; }

        public bool ShowCommentForRequester { get; set; }


        public bool ChangeSolver { get; set; }

        public bool ReturnToMainSolver { get; set; }

        public int? NewSolverId { get; set; }

        /// <summary>
        /// A value of 0 is treated like null by ChangeTicketSolver.
        /// </summary>
        public int? NewSolverGroupId { get; set; }

        public string Message { get; set; }

        public WorkTimeCostModel Cost { get; set; }

        public AttachmentsModel AttachmentsForSolver { get; set; }

        public Guid UniqueUploadIdForSolver { get; set; }

        public bool IsDetail { get; set; }

        public string RequesterLanguageAbbr { get; set; }

        public string ServiceLanguageAbbr { get; set; }


        /// <summary>
        /// Leaves every property at its default and loads nothing.
        /// </summary>
        public ChangeTicketStateModel()
        {
        }

        public ChangeTicketStateModel(int ticketId, int stateId) : base(ticketId)
        {
            // StateId must be set before LoadStuff, which reads the required columns and the state
            // name for it.
            StateId = stateId;
            LoadStuff();

            // auto approve comment
            ShowCommentForApproval = false;
            AttachmentsForApproval = null;
            ApprovalNotice = null;

            // The state record drives both comment decisions below.
            var state = Mimerex.WebApp.Models.Database.TicketState.Get(StateId);

            // The approver comment is offered only for an approval state that starts approval
            // automatically and whose comment is enabled for this ticket and StateName, which
            // LoadStuff filled in.
            if (state.IsApprovalState && state.ApprovalAutoStart && TicketState.IsCommentForApproverEnabledForState(this.TicketId, this.StateName))
            {
                this.ShowCommentForApproval = true;
                this.AttachmentsForApproval = new AttachmentsModel();
                var signature = PersonPrincipal.CurrentPerson.DefaultEmailSignatureHtml(TicketId, 0);
                // A null or empty signature yields an empty notice; otherwise the notice is a line
                // break followed by the signature.
                this.ApprovalNotice = string.IsNullOrEmpty(signature) ? "" : "<br />" + signature;
                // Each comment gets its own new upload id so that its inline images can be found
                // again in Execute; the HTML returned by the helper replaces the notice.
                this.UniqueUploadIdForApproval = Guid.NewGuid();
                this.ApprovalNotice = AttachmentHelper.InsertIntextImageTemporaryToHtml(ApprovalNotice, this.UniqueUploadIdForApproval);
            }

            // notification for requester
            if (state.SendNotificationForRequester && IsCommentForRequesterEnabledForState(TicketId, StateId))
            {
                // Offered only when the state sends requester notifications and its localized
                // template holds the CommentForRequester placeholder; the prefill works the same
                // way as for the approver comment.
                this.ShowCommentForRequester = true;
                this.AttachmentsForRequester = new AttachmentsModel();
                var signature = PersonPrincipal.CurrentPerson.DefaultEmailSignatureHtml(TicketId, 0);
                this.RequesterNotice = string.IsNullOrEmpty(signature) ? "" : "<br />" + signature;
                this.UniqueUploadIdForRequester = Guid.NewGuid();
                this.RequesterNotice = AttachmentHelper.InsertIntextImageTemporaryToHtml(RequesterNotice, this.UniqueUploadIdForRequester);
            }
            // Both languages are set only when translation is activated and enabled. The service
            // language falls back to the database default locale when the section has none. Both
            // are two-letter ISO codes, for example "de" for a German culture.
            if (ActivationHelper.IsAutomaticContentTranslationActivated
                && Mimerex.API.Common.DbProperty.AutomaticContentTranslation_Enabled)
            {
                this.RequesterLanguageAbbr = new CultureInfo(this.Ticket.RequesterPerson.LocaleId()).TwoLetterISOLanguageName;
                this.ServiceLanguageAbbr = new CultureInfo(Ticket.Section.DefaultLanguageId
                    ?? tLocale.GetDefaultDbLocaleId()).TwoLetterISOLanguageName;
            }
        }


        /// <summary>
        /// Starts from an empty Required list before RequiredColumns loads the columns for StateId,
        /// reads the localized state name, and runs the base loading last.
        /// </summary>
        public override void LoadStuff()
        {
            this.Required = new List<Mimerex.WebApp.Models.Database.tColumn>();
            RequiredColumns(StateId);
            this.StateName = Mimerex.WebApp.Models.Database.TicketState.Get(StateId).LocalizedState;
            base.LoadStuff();
        }

        /// <summary>
        /// Restores the solver-change inputs saved for this ticket. Each property is overwritten
        /// with whatever out value its lookup yields, even when the entry is missing.
        /// </summary>
        public void GetDataFromCache(int ticketId)
        {
            CacheUtil.TryGetFromCache<int?>(CacheIdUtils.NewSolverId(ticketId), out var newSolverId);
            this.NewSolverId = newSolverId;
            CacheUtil.TryGetFromCache<int?>(CacheIdUtils.NewSolverGroupId(ticketId), out var newSolverGroupId);
            this.NewSolverGroupId = newSolverGroupId;
            CacheUtil.TryGetFromCache<bool>(CacheIdUtils.ReturnToMainSolver(ticketId), out var returnToMainSolver);
            this.ReturnToMainSolver = returnToMainSolver;
            CacheUtil.TryGetFromCache<string>(CacheIdUtils.TicketMessage(ticketId), out var message);
            this.Message = message;
            CacheUtil.TryGetFromCache<WorkTimeCostModel>(CacheIdUtils.TicketCost(ticketId), out var cost);
            this.Cost = cost;
            CacheUtil.TryGetFromCache<AttachmentsModel>(CacheIdUtils.AttachmentsForSolver(ticketId), out var attachmentsForSolver);
            this.AttachmentsForSolver = attachmentsForSolver;
            CacheUtil.TryGetFromCache<Guid>(CacheIdUtils.UniqueUploadIdForSolver(ticketId), out var uniqueUploadIdForSolver);
            this.UniqueUploadIdForSolver = uniqueUploadIdForSolver;
        }

        /// <summary>
        /// Removes the same seven per-ticket entries that GetDataFromCache reads.
        /// </summary>
        public void ClearCacheData(int ticketId)
        {
            CacheUtil.RemoveItem(CacheIdUtils.NewSolverId(ticketId));
            CacheUtil.RemoveItem(CacheIdUtils.NewSolverGroupId(ticketId));
            CacheUtil.RemoveItem(CacheIdUtils.ReturnToMainSolver(ticketId));
            CacheUtil.RemoveItem(CacheIdUtils.TicketMessage(ticketId));
            CacheUtil.RemoveItem(CacheIdUtils.TicketCost(ticketId));
            CacheUtil.RemoveItem(CacheIdUtils.AttachmentsForSolver(ticketId));
            CacheUtil.RemoveItem(CacheIdUtils.UniqueUploadIdForSolver(ticketId));
        }

        #region DontShowWarning
        /// <summary>
        /// Writes the profile value first and then sets the cache entry to true for four hours, so
        /// the next status check needs no database read.
        /// </summary>
        private void SetDontShowWarningForCurrentUser()
        {
            Mimerex.API.Common.ProfileValue.InsertOrUpdate(
                PersonPrincipal.CurrentPersonId,
                DontShowWarningProfileValueName,
                null,
                1,
                false);
            CacheUtil.UpdateOrCreateItem(
                $"{DontShowWarningCacheId}_{PersonPrincipal.CurrentPersonId}",
                true,
                TimeSpan.FromHours(4));
        }

        /// <summary>
        /// Cached per current person for four hours; on a miss, DontShowWarningDbFetch decides the
        /// value and the result is cached.
        /// </summary>
        public static bool GetDontShowWarningStatus()
        {
            return CacheUtil.GetOrCreateCachedItem(
                $"{DontShowWarningCacheId}_{PersonPrincipal.CurrentPersonId}",
                () => DontShowWarningDbFetch(PersonPrincipal.CurrentPersonId),
                TimeSpan.FromHours(4));
        }

        /// <summary>
        /// Any stored integer value counts as set; a missing profile value, or one whose IntValue
        /// is null, gives false.
        /// </summary>
        private static bool DontShowWarningDbFetch(int PersonId)
        {
            var profileValue = Mimerex.API.Common.ProfileValue.Get(PersonId, DontShowWarningProfileValueName);
            return profileValue?.IntValue != null;
        }
        #endregion

        public override void Execute()
        {
            // Fails before any transaction is opened when the ticket could not be loaded.
            if (this.Ticket == null)
            {
                throw new Models.Exceptions.TicketNotFoundException(TicketId);
            }

            using (var connScope = Infrastructure.Data.ConnectionScope.Get())
            {
                // CommitTransaction is reached only after Ticket.ChangeState returns, so every
                // step below runs inside this transaction.
                connScope.BeginTransaction();

                // Runs first and reloads Ticket, so the later steps work with the new solver.
                if (this.ChangeSolver)
                {
                    ChangeTicketSolver();
                }

                // Gathers the changed properties for the custom apps that the deferred
                // notification calls.
                var caa = new Infrastructure.CustomAutoAction(
                TicketId,
                PersonPrincipal.CurrentPersonId);

                if (this.DontShowWarning && !GetDontShowWarningStatus())
                {
                    this.SetDontShowWarningForCurrentUser();
                }

                base.Execute();

                // The changed properties are shared by the custom action, the webhook and the
                // assistant update.
                var changedProperties = UpdateTicket(connScope);
                caa.AddProperty(changedProperties);

                // The callbacks are handed to the connection scope instead of running here; the
                // lambda captures caa and changedProperties.
                connScope.AddNotification(new Notification(
                    () =>
                    {
                        caa.CallCustomApps(Infrastructure.CustomAutoAction.Service.OnTicketChange);
                        Mimerex.API.Common.Webhook.WhenRequestFieldChanged(this.TicketId, PersonPrincipal.CurrentPersonId, changedProperties);
                        Mimerex.API.AI.Assistant.UpdateTicketOnChange(this.TicketId, changedProperties);
                    }));

                // Processes the approver notice HTML against its upload id before its attachments
                // are gathered.
                this.ApprovalNotice = tAct.ProcessHtmlAndImages(this.ApprovalNotice, this.UniqueUploadIdForApproval);

                // The null-conditional calls skip attachment sets that were never created.
                this.AttachmentsForApproval?.Validate();
                this.AttachmentsForRequester?.Validate();
                this.AttachmentsForSolver?.Validate();

                var store = DIContainerAccessor.Get<ITemporaryDocumentsStore>();

                // Inline images stored under the comment's upload id come first; separately
                // uploaded files are added when an attachment set exists, and Union drops
                // duplicates by the items' equality.
                var attachments = store.ToApiAttachments(this.UniqueUploadIdForApproval);
                if (AttachmentsForApproval != null)
                    attachments = attachments.Union(
                        store.ToApiAttachments(AttachmentsForApproval?.UniqueUploadId ?? Guid.Empty));
                var approvalNotice = new HtmlTextModel(ApprovalNotice, attachments);

                // Stays null when no requester comment was prepared, so ChangeState then receives
                // no requester comment.
                HtmlTextModel requesterNotice = null;
                if (RequesterNotice != null)
                {
                    RequesterNotice = tAct.ProcessHtmlAndImages(this.RequesterNotice, this.UniqueUploadIdForRequester);
                    attachments = store.ToApiAttachments(this.UniqueUploadIdForRequester);
                    if (AttachmentsForRequester != null)
                        attachments = attachments.Union(
                            store.ToApiAttachments(AttachmentsForRequester?.UniqueUploadId ?? Guid.Empty));
                    requesterNotice = new HtmlTextModel(RequesterNotice, attachments);
                }
                bool ticketClosed = Ticket.ChangeState(
                    PersonPrincipal.CurrentPersonId,
                    StateId,
                    approvalRejected: false,
                    showCommentForRequester: false,
                    showCommentForSolver: false,
                    showCommentForApproval: false,
                    showAttachments: true,
                    commentForApprover: approvalNotice,
                    commentForRequester: requesterNotice,
                    commentSentAsEmail: false,
                    notifySolvers: !ChangeSolver); // if change solver is selected, then solver will be notified abouth new acutal

                // The commit is the last step; an exception thrown earlier means it is never
                // reached.
                connScope.CommitTransaction();
            }
        }

        /// <summary>
        /// Reads the state's localized requester template for the current person's locale, joined
        /// through the ticket's section and ticket type, for states that are not removed and have
        /// requester notification on. SingleOrDefault gives null when no row matches and throws
        /// when more than one row matches.
        /// </summary>
        public static bool IsCommentForRequesterEnabledForState(int ticketId, int stateId)
        {
            var template = string.Empty;
            using (var connScope = Infrastructure.Data.ConnectionScope.Get())
            {
                template = connScope.Connection.Query<string>(@"select ts.LocalizedNotificationForRequesterTemplate as template
                from vTicketStateLoc ts
                inner join tHdSection s on s.TicketTypeId = ts.TicketTypeId
                inner join tHdTicket t on t.liHdTicketHdSectionId = s.iHdSectionId
                where t.iHdTicketId = @ticketId and ts.id = @stateId and ts.Removed IS NULL and SendNotificationForRequester = 1 and ts.TicketStateLocaleId = @localeId",
                    new { ticketId = ticketId, stateId = stateId, localeId = PersonPrincipal.CurrentPerson.LocaleId() },
                    connScope.Transaction).SingleOrDefault();
            }
            // True only when the template contains the wrapped CommentForRequester placeholder; a
            // missing template gives false.
            return template != null && template.Contains(API.SD.Model.TemplateExtensions.Wrap("CommentForRequester"));
        }

        private void ChangeTicketSolver()
        {
            var store = DIContainerAccessor.Get<ITemporaryDocumentsStore>();

            // Inline editor images are always included; separately uploaded solver attachments
            // are added when they exist.
            var attachments = store.ToApiAttachments(this.UniqueUploadIdForSolver);
            if (AttachmentsForSolver != null)
                attachments = attachments.Union(
                    store.ToApiAttachments(AttachmentsForSolver.UniqueUploadId));

            var message = new HtmlTextModel(Message, attachments);

            var newSolverId = NewSolverId;
            // A group id of 0 means no group; for example, NewSolverGroupId 0 becomes null.
            int? newSolverGroupId = NewSolverGroupId == 0 ? null : NewSolverGroupId;

            // With no target chosen and no return to the main solver, the current person takes the
            // ticket and keeps the ticket's group only if they are a member of it. For example,
            // person 7 with ticket group 3, and 7 not in group 3, gives solver 7 with no group.
            if (!ReturnToMainSolver && newSolverGroupId == null && newSolverId == null)
            {
                newSolverId = PersonPrincipal.CurrentPersonId;
                newSolverGroupId = Ticket.SolverGroupRoleId;
                if (newSolverGroupId != null && !Mimerex.API.Common.Person.IsMemberOfGroup(newSolverId.Value, newSolverGroupId.Value))
                {
                    // if current selected role is not actual solver role
                    // then we switch to main assigned solver
                    newSolverGroupId = null;
                }
            }

            Mimerex.API.SD.Ticket.ChangeSolverOrGroup(
                this.TicketId,
                newSolverId,
                newSolverGroupId,
                message,
                Cost?.ToApiCostModel(),
                forwardAndAssign: ChangeSolverFlags.ForwardAndAssign
                );

            // Reloads the ticket so that Execute continues with its state after the solver change.
            this.Ticket = tHdTicket.Get(TicketId);
        }

    }
}

/*
 * Records approval decisions on tickets, moves a ticket through the steps of its approval schema,
 * and triggers notifications and follow-up state changes. Approve, Reject, Cancel and Expire all
 * pass into MakeApprovalDecision. It opens a transaction and checks rights. It then either decides
 * every item of the person in ad hoc mode or updates the current item through
 * UpdateCurrentApprovalData. An accepted item goes through ApproveStep and GoToNextApprovalStep,
 * which create the next item with CreateApprovalItem and run CheckAutomaticApproval. That check
 * can call Approve again, so one decision can auto-approve several steps in a row. Each nested
 * method opens its own scope and transaction from the shared dbContext inside the outer one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.SD.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Context;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.Context.DB;
using Mimerex.API.Utils;

namespace Mimerex.API.SD.Service
{
    using TicketState = Mimerex.API.Common.Model.Database.TicketState;
    /// <summary>
    /// All fields are injected and read-only, so the service holds no per-call state; everything it
    /// changes goes through the repositories and the shared database scope.
    /// </summary>
    internal class ApprovalService : ServiceBase, IApprovalService
    {
        private readonly ITicketStateRepository ticketStateRepository;
        private readonly ITicketRepository ticketRepository;
        private readonly IDbContext dbContext;
        private readonly IPersonRepository personRepository;
        private readonly ITicketApprovalItemRepository ticketApprovalItemRepository;
        private readonly ITicketApprovalRepository ticketApprovalRepository;
        private readonly ICurrentPersonService currentPersonService;
        private readonly IDocumentRepository documentRepository;
        private readonly IWebServiceContext webServiceContext;
        private readonly IApprovalSchemaItemRepository approvalSchemaItemRepository;
        private readonly IPersonRightsService personRightsService;
        private readonly ISectionService sectionService;
        /// <summary>
        /// A new state change service is created from this factory at the moment a ticket state has
        /// to change after approval.
        /// </summary>
        private readonly IStateChangeServiceFactory stateChangeServicefactory;
        private readonly IPersonTicketDisplayRepository personTicketDisplayRepository;
        /// <summary>
        /// A new notification service is created for each decision, step or cancelled item rather
        /// than being kept in a field.
        /// </summary>
        private readonly INotificationServiceFactory notificationServiceFactory;

        public ApprovalService(ITicketStateRepository ticketStateRepository, ITicketRepository ticketRepository, IDbContext dbContext, IPersonRepository personRepository, ITicketApprovalItemRepository ticketApprovalItemRepository, ITicketApprovalRepository ticketApprovalRepository, ICurrentPersonService currentPersonService, IDocumentRepository documentRepository, IWebServiceContext webServiceContext, IApprovalSchemaItemRepository approvalSchemaItemRepository, IPersonRightsService personRightsService, ISectionService sectionService, IStateChangeServiceFactory stateChangeServiceFactory, IPersonTicketDisplayRepository personTicketDisplayRepository, INotificationServiceFactory notificationServiceFactory)
        {
            this.ticketStateRepository = ticketStateRepository;
            this.ticketRepository = ticketRepository;
            this.dbContext = dbContext;
            this.personRepository = personRepository;
            this.ticketApprovalItemRepository = ticketApprovalItemRepository;
            this.ticketApprovalRepository = ticketApprovalRepository;
            this.currentPersonService = currentPersonService;
            this.documentRepository = documentRepository;
            this.webServiceContext = webServiceContext;
            this.approvalSchemaItemRepository = approvalSchemaItemRepository;
            this.personRightsService = personRightsService;
            this.sectionService = sectionService;
            stateChangeServicefactory = stateChangeServiceFactory;
            this.personTicketDisplayRepository = personTicketDisplayRepository;
            this.notificationServiceFactory = notificationServiceFactory;
        }

        /// <summary>
        /// Returns the id of the approval item left open after this acceptance, or 0 when approval
        /// has ended or the state uses ad hoc approval. nextApprovalStep picks a specific schema
        /// item instead of the next one in order. finishApproval ends approval without opening
        /// another step.
        /// </summary>
        public int Approve(int ticketId, Common.Model.HtmlTextModel message, int? personId = null, int? nextApprovalStep = null,
            bool finishApproval = false, bool ignoreRequiredColumns = false, bool ignoreRights = false)
        {
            return MakeApprovalDecision(tHdTicketApprovalItem.ApprovalResult.Accepted, message, ticketId, personId,
                nextApprovalStep, finishApproval, ignoreRequiredColumns, ignoreRights);            
        }

        /// <summary>
        /// Acts as the current person, because no personId is passed, and needs no approver rights;
        /// the returned item id is discarded.
        /// </summary>
        public void Cancel(int ticketId, bool ignoreRequiredColumns = false)
        {
            MakeApprovalDecision(tHdTicketApprovalItem.ApprovalResult.Canceled, null, ticketId: ticketId, ignoreRequiredColumns: ignoreRequiredColumns);
        }

        /// <summary>
        /// A null or 0 personId falls back to the current person inside MakeApprovalDecision, and
        /// that person must hold approver rights.
        /// </summary>
        public void Reject(int ticketId, Common.Model.HtmlTextModel message, int? personId = null, bool ignoreRequiredColumns = false)
        {
            MakeApprovalDecision(tHdTicketApprovalItem.ApprovalResult.Rejected, message, ticketId, personId, ignoreRequiredColumns: ignoreRequiredColumns);
        }

        /// <summary>
        /// Like Cancel, this runs as the current person without a rights check; only the result
        /// code and the notification differ.
        /// </summary>
        public void Expire(int ticketId, bool ignoreRequiredColumns = false)
        {
            Log.Trace("{TicketId} {IgnoreRequiredColumns}", ticketId, ignoreRequiredColumns);
            MakeApprovalDecision(tHdTicketApprovalItem.ApprovalResult.Expired, null, ticketId: ticketId, ignoreRequiredColumns: ignoreRequiredColumns);
        }

        /// <summary>
        /// The cut-off uses UTC, the same clock MakeApprovalDecision and GoToNextApprovalStep use
        /// for the times they store.
        /// </summary>
        public IEnumerable<int> GetTicketIdsForExpiration() => this.ticketApprovalItemRepository.GetTicketIdsForExpiration(DateTime.UtcNow);
       
        /// <summary>
        /// The new item starts with NoResult, and a null approverPersonId leaves it without a fixed
        /// approver until UpdateCurrentApprovalData fills one in. personId is the person whose
        /// display flag is reset, not the approver.
        /// </summary>
        public tHdTicketApprovalItem CreateApprovalItem(int? approverPersonId, int? schemaItemId, double expirationHours, DateTime approvalBegin, int approvalId, int actId, int ticketId, int personId)
        {
            var item = new tHdTicketApprovalItem
            {
                liHdTicketApprovalItemHdTicketApprovalId = approvalId,
                liHdTicketApprovalItemHdTicketApprovalItemResultId = (int)tHdTicketApprovalItem.ApprovalResult.NoResult,
                liHdTicketApprovalItemPersonId = approverPersonId,
                liHdTicketApprovalItemApprovalSchemaItemId = schemaItemId,
                MessageForApproverActId = actId,
                Started = approvalBegin
            };

            // Zero or negative hours leave dExpiration unset. For example, a begin of 08:00 with
            // 24 hours expires at 08:00 the next day.
            if (expirationHours > 0)
            {
                item.dExpiration = approvalBegin.AddHours(expirationHours);
            }

            // GoToNextApprovalStep reads iHdTicketApprovalItemId from the returned item, so Create
            // has to leave the new id on this object.
            ticketApprovalItemRepository.Create(item);

            this.personTicketDisplayRepository.MarkTicketNotDisplayed(ticketId, personId);

            return item;
        }

        /// <summary>
        /// Writes the decision time, result code and plain-text notes onto one item. A cancel also
        /// records who cancelled on the parent approval. An accept or reject also settles the
        /// approver and the deputy, and stores attachments and HTML notes.
        /// </summary>
        private void UpdateCurrentApprovalData(int ticketApprovalItemId, int personId, Common.Model.HtmlTextModel statement, DateTime approvalTime, 
            tHdTicketApprovalItem.ApprovalResult approvalResult)
        {
            Log.Trace("{TicketApprovalItemId} {PersonId} {Plaintext} {ApprovalTime} {ApprovalResult}", ticketApprovalItemId, personId, statement?.Plaintext, approvalTime, approvalResult);

            using (this.dbContext.GetScope())
            {
                var approvalItem = this.ticketApprovalItemRepository.GetById(ticketApprovalItemId);

                approvalItem.dHdTicketApprovalItem = approvalTime;
                approvalItem.liHdTicketApprovalItemHdTicketApprovalItemResultId = (int)approvalResult;
                approvalItem.mHdTicketApprovalItemNotes = statement?.Plaintext;

                if (approvalResult == tHdTicketApprovalItem.ApprovalResult.Canceled)
                {
                    var approval = this.ticketApprovalRepository.GetById(approvalItem.liHdTicketApprovalItemHdTicketApprovalId);
                    // A personId of 0 or less is stored as no person.
                    approval.CanceledPersonId = personId > 0 ? personId : null;
                    this.ticketApprovalRepository.Update(approval);
                }
                else if (approvalResult == tHdTicketApprovalItem.ApprovalResult.Accepted || approvalResult == tHdTicketApprovalItem.ApprovalResult.Rejected)
                {
                    // An item with no fixed approver gets the absent approver found for the
                    // deciding person, if there is one, and otherwise the deciding person. For
                    // example, with no absent approver, person 40 becomes the approver.
                    if (approvalItem.liHdTicketApprovalItemPersonId is null or 0)
                    {
                        var absentApproverId = this.ticketApprovalItemRepository.GetAbsentApproverId(approvalItem.iHdTicketApprovalItemId, personId);
                        if (absentApproverId > 0)
                        {
                            approvalItem.liHdTicketApprovalItemPersonId = absentApproverId;
                        }
                        else
                        {
                            approvalItem.liHdTicketApprovalItemPersonId = personId > 0 ? personId : null;
                        }
                    }

                    // Decisions made by the system person, such as automatic approvals, skip
                    // deputy, attachment and HTML handling. statement is never null here because
                    // MakeApprovalDecision replaces null with an empty model.
                    if (ticketApprovalItemId > 0 && personId != this.personRepository.GetSystem().iPersonId)
                    {
                        // When someone other than the recorded approver decides, that person is
                        // stored as deputy. For example, approver 12 and deciding person 40 give
                        // DeputyApproverPersonId 40.
                        if (personId != approvalItem.liHdTicketApprovalItemPersonId)
                        {
                            approvalItem.DeputyApproverPersonId = personId;
                        }

                        Log.Trace("Uploading attachments");
                        // Attachments are saved first and then tied to this item, so the second
                        // call can find them.
                        statement.SaveAttachmentsToDB(this.dbContext, this.documentRepository);
                        statement.UpdateAttachmentsAfterApprovalSave(ticketApprovalItemId, this.dbContext, this.documentRepository);

                        // The HTML notes are stored with scripts stripped.
                        approvalItem.ApprovalItemNotesHtml = statement.HtmlText.StripJavaScript(true);
                    }
                }

                // The update runs for every result, so an expired item still gets its time, result
                // code and notes.
                this.ticketApprovalItemRepository.Update(approvalItem);
            }
        }

        /// <summary>
        /// Serves as the main path for every decision. It returns the id of the next open approval
        /// item, or 0 when approval ends or ad hoc mode handled the decision. Any exception before
        /// CommitTransaction leaves the transaction uncommitted.
        /// </summary>
        private int MakeApprovalDecision(tHdTicketApprovalItem.ApprovalResult approvalDecision, Common.Model.HtmlTextModel statement, 
            int ticketId, int? personId = null, int? nextApprovalStep = null, bool finishApproval = false, 
            bool ignoreRequiredColumns = false, bool ignoreRights = false)
        {
            Log.Trace("{ApprovalDecision} {Plaintext} {TicketId} {PersonId} {NextApprovalStep} {FinishApproval} {IgnoreRequiredColumns} {IgnoreRights}", approvalDecision, statement?.Plaintext, ticketId, personId, nextApprovalStep, finishApproval, ignoreRequiredColumns, ignoreRights);

            using (IConnectionScope scope = this.dbContext.GetScope())
            {
                // The outer transaction wraps the nested scopes opened by ApproveStep,
                // GoToNextApprovalStep and UpdateCurrentApprovalData.
                scope.BeginTransaction();
                // The state is captured before anything changes, so it can later show whether
                // nested processing already moved the ticket.
                int ticketStateId = this.ticketRepository.GetById(ticketId).TicketStateId;
                if (!personId.HasValue || personId == 0)
                {
                    personId = this.currentPersonService.Get().iPersonId;
                }

                // Only Accept and Reject check approver authority, and ignoreRights bypasses even
                // that; Cancel and Expire do not check it.
                if (!ignoreRights && (approvalDecision == tHdTicketApprovalItem.ApprovalResult.Accepted || approvalDecision == tHdTicketApprovalItem.ApprovalResult.Rejected) 
                    && !this.personRightsService.IsTicketApprovalAuthority(personId.Value, ticketId))
                {
                    throw new ApprovalException($"User with ID {personId.Value} does not have approver permissions for this approval step.");
                }

                // An empty model lets the later code read Plaintext and handle attachments without
                // null checks.
                if (statement == null)
                {
                    statement = new Common.Model.HtmlTextModel(string.Empty, null);
                }

                // In ad hoc mode, every item open for this person is decided and no schema step is
                // advanced, so 0 is returned. Cancel and Expire reach ApproveOrRejectAdHoc and
                // throw ApprovalException there.
                if (this.ticketStateRepository.IsAdHocApprovalEnabled(ticketStateId))
                {                   
                    this.ApproveOrRejectAdHoc(approvalDecision, ticketId, statement, personId.Value);
                    scope.CommitTransaction();
                    return 0;
                }

                // The target state is resolved before the item is updated and before any next step
                // is created.
                TicketState newStateAfterApprovalStep = this.ticketStateRepository.GetStateAfterApprovalStep(approvalDecision, ticketId);
                var approvalItemId = this.ticketApprovalItemRepository.GetTicketCurrentApprovalItemId(ticketId);
                // A ticket with no current approval item cannot take a decision.
                if (!approvalItemId.HasValue)
                {
                    throw new TicketApprovalNotInProgressException();
                }

                int ticketApprovalItemId = approvalItemId.Value;

                var approvalTime = DateTime.UtcNow;
                this.UpdateCurrentApprovalData(ticketApprovalItemId, personId.Value, statement, approvalTime, approvalDecision);

                // This stays 0 unless an accepted step opens another item.
                var newApprovalItemId = 0;
                var notificationService = this.notificationServiceFactory.Create();

                switch (approvalDecision)
                {
                    case tHdTicketApprovalItem.ApprovalResult.Accepted:
                        newApprovalItemId = this.ApproveStep(ticketApprovalItemId, ticketId, approvalTime, personId.Value, nextApprovalStep, finishApproval);
                        break;
                    case tHdTicketApprovalItem.ApprovalResult.Rejected:
                        // A rejection notice is skipped for the target states excluded by
                        // CanApprovalRejectNotificationBeSend.
                        if (this.CanApprovalRejectNotificationBeSend(newStateAfterApprovalStep, ticketStateId))
                        {
                            notificationService.NotifyOnTicketRejected(ticketApprovalItemId);
                        }
                        break;
                    case tHdTicketApprovalItem.ApprovalResult.Canceled:
                        notificationService.NotifyOnTicketApprovalCanceled(ticketId);
                        break;
                    case tHdTicketApprovalItem.ApprovalResult.Expired:
                        notificationService.NotifyOnTicketExpired(ticketId);
                        break;
                    default:
                        throw new NotImplementedException($"Operation {approvalDecision} is not implemented for approval decision.");
                }

                // The ticket is reloaded because ApproveStep and any automatic approval below it
                // may have changed it, including its state.
                var ticket = this.ticketRepository.GetById(ticketId);

                // If a nested automatic approval already changed the state, this outer call skips
                // clearing the approval and changing the state, so those steps happen only once.
                var actionsNotChanged = ticketStateId == ticket.TicketStateId;

                // Approval is over when no new item was opened or finishApproval was requested.
                // The ticket's link to the approval and its waiting email field are then cleared.
                if (actionsNotChanged && (newApprovalItemId == 0 || finishApproval))
                {
                    Log.Trace("Approval ends");
                    ticket.ApprovalId = null;
                    ticket.sHdTicketWaitingForEmail = null;
                    this.ticketRepository.Update(ticket);
                }

                // The follow-up state applies only when approval ended with no new item and a real
                // target state exists; a null target or id 0 means there is none.
                if (actionsNotChanged && newApprovalItemId == 0 && newStateAfterApprovalStep != null && newStateAfterApprovalStep.id != 0)
                {
                    var currentSectionId = this.sectionService.GetByTicketId(ticketId).TicketTypeId;
                    // The target state must belong to the ticket's current section unless its
                    // behavior id is 9.
                    if (currentSectionId == newStateAfterApprovalStep.TicketTypeId || newStateAfterApprovalStep.TicketStateBehaviorId == 9)
                    {
                        var stateChangeService = this.stateChangeServicefactory.Create();
                        // The change is flagged as coming after approval and skips rights checks,
                        // while required-column checking follows the caller's flag.
                        var stateChangeSettings = new Model.ChangeTicketStateSettingsModel
                        {
                            IsAfterApproval = true,
                            IgnoreRequiredColumns = ignoreRequiredColumns,
                            IgnoreRights = true
                        };

                        stateChangeService.Change(ticketId, newStateAfterApprovalStep.id, personId.Value, stateChangeSettings);
                    }
                }

                // The finished-item notice and the display reset run for every decision that
                // reaches this point, after any state change.
                notificationService.NotifyOnTicketApprovalItemFinished(ticketApprovalItemId);
                this.personTicketDisplayRepository.MarkTicketNotDisplayed(ticketId, personId.Value);
                scope.CommitTransaction();
                
                return newApprovalItemId;
            }
        }

        /// <summary>
        /// Advances past an accepted item and returns the next open item id, or 0 when approval is
        /// complete. A -1 from GoToNextApprovalStep means the requested step is not valid for this
        /// ticket and becomes an ApprovalException that rolls back this scope.
        /// </summary>
        private int ApproveStep(int ticketApprovalItemId, int ticketId, DateTime approvalTime, int personId, int? nextStep = null, bool finishApproval = false)
        {
            Log.Trace("{TicketApprovalItemId} {TicketId} {ApprovalTime} {PersonId} {NextStep} {FinishApproval}", ticketApprovalItemId, ticketId, approvalTime, personId, nextStep, finishApproval);

            using (IConnectionScope scope = this.dbContext.GetScope())
            {
                try
                {
                    scope.BeginTransaction();
                    // finishApproval skips the lookup, so approval ends even when the schema has
                    // further steps.
                    int nextApprovalStepItemId = !finishApproval ? this.GoToNextApprovalStep(ticketApprovalItemId, approvalTime, ticketId, personId, nextStep) : 0;
                    if (nextApprovalStepItemId == -1)
                    {
                        throw new ApprovalException("Invalid next approval step");
                    }

                    var notificationService = this.notificationServiceFactory.Create();

                    // A positive id means a new step is waiting and its approver is notified;
                    // otherwise the whole approval counts as accepted.
                    if (nextApprovalStepItemId > 0)
                    {
                        notificationService.NotifyOnTicketApprovalItem(nextApprovalStepItemId);
                    }
                    else
                    {
                        notificationService.NotifyOnTicketAccepted(ticketApprovalItemId);
                    }

                    scope.CommitTransaction();
                    return nextApprovalStepItemId;
                }
                catch (ApprovalException)
                {
                    scope.RollbackTransaction();
                    throw;
                }
            }
        }

        /// <summary>
        /// Jumps from current step to next step of the approval schema => creates new approval item
        /// </summary>
        private int GoToNextApprovalStep(int ticketApprovalItemId, DateTime approvalTime, int ticketId, int personId, int? nextApprovalSchemaItemId = null)
        {
            Log.Trace("{TicketApprovalItemId} {ApprovalTime} {TicketId} {PersonId} {NextApprovalSchemaItemId}", ticketApprovalItemId, approvalTime, ticketId, personId, nextApprovalSchemaItemId);

            using (IConnectionScope scope = this.dbContext.GetScope())
            {
                scope.BeginTransaction();
                // With no explicit step, or step 0, the next item in schema order is taken. An
                // explicit id is first checked against the ticket, and 0 from that check yields
                // -1.
                if (!nextApprovalSchemaItemId.HasValue || nextApprovalSchemaItemId.Value == 0)
                {
                    nextApprovalSchemaItemId = this.approvalSchemaItemRepository.GetNextItemId(ticketId, ticketApprovalItemId);   
                }
                else
                {
                    nextApprovalSchemaItemId = this.approvalSchemaItemRepository.GetItemIdForTicket(ticketId, nextApprovalSchemaItemId.Value);
                    if (nextApprovalSchemaItemId == 0)
                    {
                        return -1;
                    }
                }

                // A next item id of 0 or less means the schema has no further step, so 0 is
                // returned.
                if (nextApprovalSchemaItemId > 0)
                {
                    Log.Trace("Approval has next step {SchemaItemId}", nextApprovalSchemaItemId);
                    // Loads the settings the next step has at approvalTime: expiration hours, the
                    // approval id and the auto-approve flags CheckAutomaticApproval reads.
                    ApprovalSchemaStepModel queryResult = this.approvalSchemaItemRepository.GetStep(ticketId, nextApprovalSchemaItemId.Value, approvalTime);
                    tHdTicketApprovalItem prevStep = this.ticketApprovalItemRepository.GetById(ticketApprovalItemId);

                    // The new item has no fixed approver and carries over the message act of the
                    // previous item.
                    var newApprovalItem = this.CreateApprovalItem(null, nextApprovalSchemaItemId, queryResult.ExpirationHours, approvalTime, queryResult.TicketApprovalId, prevStep.MessageForApproverActId, ticketId: ticketId, personId: personId);
                    
                    // not necessary, but "CheckAutomaticApproval" requires to have assigned "ourTicket" object properly
                    tHdTicket ourTicket = this.ticketRepository.GetById(ticketId);
                    ourTicket.sHdTicketWaitingForEmail = null;
                    this.ticketRepository.Update(ourTicket);
                    
                    // The result is the new item id, or, if the step was approved automatically,
                    // whatever item the nested Approve left open.
                    var result = this.CheckAutomaticApproval(queryResult, ourTicket, newApprovalItem.iHdTicketApprovalItemId, false);
                    scope.CommitTransaction();

                    return result;
                }

                scope.CommitTransaction();
                return 0;
            }
        }

        /// <summary>
        /// Decides whether a newly opened step is approved at once, without a person, and returns
        /// the id of the item left open. With isApprovalStarting true, 0 is returned after any
        /// automatic approval.
        /// </summary>
        public int CheckAutomaticApproval(ApprovalSchemaStepModel approvalStep, tHdTicket ticket, int approvalItemId, bool isApprovalStarting)
        {
            // With no step or no ticket there is nothing to check, so the given item id is
            // returned unchanged.
            if (approvalStep == null || ticket == null)
            {
                return approvalItemId;
            }


            var customerLanguage = this.sectionService.GetTicketSectionLanguage(ticket.iHdTicketId);

            int systemPersonId = this.personRepository.GetSystem().iPersonId;
            int guestPersonId = this.personRepository.GetGuest().iPersonId;

            // The right is checked for the ticket's user (the requester), not for the person who
            // made the previous decision.
            bool mayApprove = this.personRightsService.IsTicketApprovalAuthority(ticket.liHdTicketUserPersonId, ticket.iHdTicketId);

            var autoApproveBySelfChecked = approvalStep.AutoApproveByRequester && mayApprove;

            // The requester-authority flag triggers automatic approval only when the ticket's user
            // is the guest person.
            bool autoApproverAuthorityRequester = approvalStep.AuthorityRequester && guestPersonId == ticket.liHdTicketUserPersonId;

            bool autoManagerAuthority = false;

            // A manager step is approved automatically when the requester may approve. It is also
            // approved by the system when the requested-for person is a real person, neither
            // system nor guest, who has no manager.
            if (approvalStep.AuthorityManagerOfUser || approvalStep.AuthorityRootManagerOfUser)
            {
                if (mayApprove)
                {
                    autoManagerAuthority = true;
                }
                else if (ticket.RequestedForPersonId != systemPersonId && ticket.RequestedForPersonId != guestPersonId)
                {
                    var personRequestedFor = this.personRepository.GetById(ticket.RequestedForPersonId);
                    if (personRequestedFor != null)
                    {
                        if (!personRequestedFor.liPersonManagerPersonId.HasValue)
                        {
                            Log.Trace("Auto approve because person requested for has no manager");

                            string autoApproveMessage = Mimerex.API.Resources.Localization.ResourceManager.GetString("ApprovedAutomaticallyBecauseNoManager", customerLanguage);
                            // With no manager there is nobody to approve a manager step, so the
                            // system approves it and the item still open afterwards is returned.
                            var nextOpenItemId = this.MakeApprovalDecision(tHdTicketApprovalItem.ApprovalResult.Accepted, new Common.Model.HtmlTextModel(autoApproveMessage), ticket.iHdTicketId, systemPersonId, ignoreRights: true);
                            // The recursive decision runs as the system person with rights
                            // ignored, and its open item id is returned unless approval is just
                            // starting.
                            return isApprovalStarting ? 0 : nextOpenItemId;
                        }
                    }
                }
            }

            // The first branch also covers manager steps the requester may approve. The message
            // goes out in the ticket section's language.
            if (autoApproveBySelfChecked || autoApproverAuthorityRequester || autoManagerAuthority)
            {
                Log.Trace("Auto approve by requester");

                string autoApproveMessage = Mimerex.API.Resources.Localization.ResourceManager.GetString("ApprovedAutomaticallyByRequester", customerLanguage);
                // A guest requester cannot act, so the system person approves with rights ignored.
                // For example, with guest user 2 and system 1, Approve runs as person 1 with
                // ignoreRights true.
                var personId = guestPersonId == ticket.liHdTicketUserPersonId ? systemPersonId : ticket.liHdTicketUserPersonId;
                approvalItemId = this.Approve(ticket.iHdTicketId, new Common.Model.HtmlTextModel(autoApproveMessage), 
                    personId, ignoreRights: personId == systemPersonId);

                // When approval is starting, the caller gets 0 whatever item the nested Approve
                // left open.
                if (isApprovalStarting)
                {
                    approvalItemId = 0;
                }
            }
            else if (!isApprovalStarting && approvalStep.AutoApproveStepsSameApprover 
                && this.ticketApprovalRepository.AnyOfCurrentApproversApprovedInPreviousSteps(ticket.iHdTicketId, approvalStep.TicketApprovalId))
            {
                Log.Trace("Auto approve by approver from previous steps");
                string autoApproveMessage = Resources.Localization.ResourceManager.GetString("ApprovedAutomaticallyByPreviousApprovers", customerLanguage);

                approvalItemId = this.Approve(ticket.iHdTicketId, new Common.Model.HtmlTextModel(autoApproveMessage), systemPersonId, ignoreRights: true);
            }

            return approvalItemId;
        }

        /// <summary>
        /// Cancels chosen open items of an ad hoc approval. All ids are validated before anything
        /// is read, and the state must allow ad hoc approval. A ticket without an approval, or an
        /// empty id list, returns without changes.
        /// </summary>
        public void CancelItems(int ticketId, IEnumerable<int> approvalItemIds)
        {
            if (ticketId <= 0)
            {
                throw new ArgumentException("Value of parameter ticketId must be positive.");
            }

            if (approvalItemIds == null)
            {
                throw new ArgumentException("Missing approvalItemIds.");
            }

            // Zero or negative ids are rejected as a whole list, so none of them gets cancelled.
            if (approvalItemIds.Any(id => id <= 0))
            {
                throw new ArgumentException("approvalItemIds must be positive integers.");
            }

            var ticket = this.ticketRepository.GetById(ticketId);
            if (ticket == null)
            {
                throw new ArgumentException($"Ticket {ticketId} not found.");
            }

            if (!this.ticketStateRepository.IsAdHocApprovalEnabled(ticket.TicketStateId))
            {
                throw new ApprovalException($"Could not cancel approval because state {ticket.TicketStateId} is not properly set.");
            }

            if (!ticket.ApprovalId.HasValue || !approvalItemIds.Any())
            {
                return;
            }

            using (IConnectionScope scope = this.dbContext.GetScope())
            {
                scope.BeginTransaction();

                // Active items are loaded once. Ids that do not match an active item of this
                // ticket are skipped without error.
                IEnumerable<tHdTicketApprovalItem> ticketApprovalItems = this.ticketApprovalItemRepository.GetActive(ticketId);
                // Distinct makes a repeated id cancel its item only once.
                foreach (var itemToCancelId in approvalItemIds.Distinct())
                {
                    var itemToCancel = ticketApprovalItems.Where(i => i.iHdTicketApprovalItemId == itemToCancelId).FirstOrDefault();
                    var now = DateTime.UtcNow;

                    if (itemToCancel != null)
                    {
                        this.CancelItem(itemToCancel, now);
                    }
                }

                // The event receives the list as passed in, including repeated ids and ids that
                // matched nothing.
                this.webServiceContext.Events.AddOnApproverCanceledEvent(ticketId, approvalItemIds);

                scope.CommitTransaction();
            }
        }

        /// <summary>
        /// Uses the ApprovalCanceled result, which differs from the Canceled result of a
        /// whole-approval cancel, and leaves the parent approval and the ticket untouched.
        /// </summary>
        private void CancelItem(tHdTicketApprovalItem approvalItem, DateTime canceled)
        {
            approvalItem.liHdTicketApprovalItemHdTicketApprovalItemResultId = (int)tHdTicketApprovalItem.ApprovalResult.ApprovalCanceled;
            approvalItem.dHdTicketApprovalItem = canceled;
            this.ticketApprovalItemRepository.Update(approvalItem);

            this.notificationServiceFactory.Create().NotifyOnTicketApprovalItemFinished(approvalItem.iHdTicketApprovalItemId);
        }

        /// <summary>
        /// Applies one decision to every item the repository returns for this person and ticket.
        /// Each item gets its own event, notification and display reset. An empty result does
        /// nothing.
        /// </summary>
        private void ApproveOrRejectAdHoc(tHdTicketApprovalItem.ApprovalResult approvalDecision, int ticketId, Common.Model.HtmlTextModel comment, int personId)
        {
            if (approvalDecision != tHdTicketApprovalItem.ApprovalResult.Accepted && approvalDecision != tHdTicketApprovalItem.ApprovalResult.Rejected)
            {
                throw new ApprovalException("Invalid approval decision, only Accept and Reject are supported.");
            }

            IEnumerable<tHdTicketApprovalItem> approvalItemsToApprove = this.ticketApprovalItemRepository.GetItemsToApprove(ticketId, personId);

            foreach (var approvalItem in approvalItemsToApprove)
            {
                // Each item gets its own UtcNow, so times can differ slightly between items
                // decided in one call.
                UpdateCurrentApprovalData(approvalItem.iHdTicketApprovalItemId, personId, comment, DateTime.UtcNow, approvalDecision);

                var notificationService = this.notificationServiceFactory.Create();

                if (approvalDecision == tHdTicketApprovalItem.ApprovalResult.Accepted)
                {
                    this.webServiceContext.Events.AddOnApprovedEvent(ticketId, approvalItem.iHdTicketApprovalItemId);
                    notificationService.NotifyOnTicketAccepted(approvalItem.iHdTicketApprovalItemId);
                }
                else if (approvalDecision == tHdTicketApprovalItem.ApprovalResult.Rejected)
                {
                    this.webServiceContext.Events.AddOnRejectedEvent(ticketId, approvalItem.iHdTicketApprovalItemId);
                    notificationService.NotifyOnTicketRejected(approvalItem.iHdTicketApprovalItemId);
                }

                this.personTicketDisplayRepository.MarkTicketNotDisplayed(ticketId, personId);
            }
        }

        /// <summary>
        /// Returns false when a rejection would move the ticket into a different state with
        /// behavior 3 and CloseAfterSolution set, or with behavior 11. For example, original state
        /// 5 and a new state 7 with behavior 11 give false, while staying in state 7 gives true. A
        /// null new state gives true.
        /// </summary>
        private bool CanApprovalRejectNotificationBeSend(TicketState newState, int originalStateId)
        {
            if (newState != null && newState.TicketStateBehaviorId == 3 && newState.CloseAfterSolution && originalStateId != newState.id) return false; //stav pro vyřešení
            if (newState != null && newState.TicketStateBehaviorId == 11 && originalStateId != newState.id) return false; //vrátit k doplnění
            return true;
        }

        public IEnumerable<tHdTicketApprovalItem> GetCurrentApprovalItems(int ticketId)
        {
            Log.Trace("{TicketId}", ticketId);
            return ticketApprovalItemRepository.GetCurrent(ticketId);
        }

        public tHdTicketApprovalItem GetApprovalItemById(int approvalItemId)
        {
            Log.Trace("{ApprovalItemId}", approvalItemId);
            return ticketApprovalItemRepository.GetById(approvalItemId);
        }
    }
}

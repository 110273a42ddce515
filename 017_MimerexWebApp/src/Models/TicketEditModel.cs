/*
 * Carries the "Edit" form for a ticket's main fields, internal target, requester options, state
 * and custom columns. The numbered constructor copies the stored values and calls LoadStuff to
 * build the select lists and derived flags. Execute runs in one transaction. It writes the posted
 * values onto Ticket and lets SaveTicketChanges compare them with a fresh database copy to get the
 * changed property names. It copies back the columns the server keeps up to date, updates the row
 * and reruns time calculations when the requester or internal target deadline changed. Then it
 * saves custom columns, participants, state and the full-text index. Custom apps, webhooks and the
 * AI assistant are queued as a notification on the scope.
 */
using System.ComponentModel.DataAnnotations;

using Dapper;
using Dapper.Contrib.Extensions;

using Microsoft.AspNetCore.Mvc.Rendering;

using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Metadata;
using Mimerex.WebApp.Resources;
using static Mimerex.WebApp.Models.Database.tHdTicket;

namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// This model transfers data between view and controller when manipulating ticket in action "Edit".
    /// This action is tied to TicketEdit.cshtml view and TicketController Edit methods.
    /// </summary>
    [TicketConditionalDisplay]
    public class TicketEditModel : TicketActionModel
    {
        #region Display Properties
        [Display(Name = "State", ResourceType = typeof(Localization))]
        public int TicketStateId { get; set; }

        [Required]
        [Display(Name = "RequestName", ResourceType = typeof(Localization))]
        public string ticketName { get; set; }

        [DisplayConditionAs("Impact")]
        [Display(Name = "Impact", ResourceType = typeof(Localization))]
        public string sImpact { get; set; }

        [DisplayConditionAs("Urgency")]
        [Display(Name = "Urgency", ResourceType = typeof(Localization))]
        public string sUrgency { get; set; }

        [DisplayConditionAs("Priority")]
        [Display(Name = "Priority", ResourceType = typeof(Localization))]
        public string sPriority { get; set; }

        [DisplayConditionAs("sHdTicketSla")]
        [Display(Name = "SLA", ResourceType = typeof(Localization))]
        [Required]
        public int liHdTicketSlaId { get; set; }

        [Display(Name = "Notes", ResourceType = typeof(Localization))]
        public string mHdTicketNotice { get; set; }

        [Display(Name = "DeviceCode", ResourceType = typeof(Localization))]
        public string sHdTicketDeviceCode { get; set; }

        [Display(Name = "RelatedAccount", ResourceType = typeof(Localization))]
        [DisplayConditionAs("RelatedAccount")]
        public int? RelatedAccountId { get; set; }

        public int? iHdTicketSolverOrder { get; set; }
        public string sHdTicketGroup { get; set; }

        [Display(Name = "InternalTarget", ResourceType = typeof(Localization))]
        [DisplayConditionAs("InternalTarget")]
        public InternalTarget InternalTarget { get; set; }

        [Display(Name = "UnregisteredUser", ResourceType = typeof(Localization))]
        public bool UnregisteredUser { get; set; }

        [Display(Name = "RequestedForLong", ResourceType = typeof(Localization))]
        public bool RequestedForEnabled { get; set; }
        #endregion

        public int? RequestedForSuggestionHelper { get; set; }

        /// <summary>
        /// Used to suggest related information
        /// </summary>
        public int? RequestedForSuggestionAccountId => tPerson.Get(Ticket.liHdTicketUserPersonId)?.liAccountId;
        /// <summary>
        /// Showing RequestedBy switch
        /// </summary>
        public bool ShowRequestedFor()
        {
            // Decides whether the view offers the "requested for" switch; Execute also uses it to
            // decide when to reset RequestedForPersonId.
            return tPerson.IsPersonTicketRequesterAuthority(Ticket.liHdTicketUserPersonId);
        }

        public IEnumerable<TicketState> states;
        public bool isResolved;
        public IEnumerable<SelectListItem> availableStates { get; set; }
        public IEnumerable<SelectListItem> impactList { get; set; }
        public IEnumerable<SelectListItem> urgencyList { get; set; }
        public IEnumerable<SelectListItem> priorityList { get; set; }
        public IEnumerable<SelectListItem> slaList { get; set; }
        public CustomColumns customCols { get; set; }
        public bool approvalInProgress { get; private set; }

        #region Constructors
        public TicketEditModel(int id) : base(id)
        {
            this.TicketStateId = this.Ticket.TicketStateId;
            // Called after TicketStateId is set. The Select in LoadStuff is deferred, so each
            // item's Selected flag reads TicketStateId when the list is enumerated.
            LoadStuff();
            this.ticketName = this.Ticket.sHdTicket;
            this.sImpact = this.Ticket.Impact.ToString();
            this.sUrgency = this.Ticket.Urgency.ToString();
            this.sPriority = this.Ticket.Priority.ToString();
            this.liHdTicketSlaId = this.Ticket.liHdTicketSlaId;
            this.sHdTicketDeviceCode = this.Ticket.sHdTicketDeviceCode;
            this.RelatedAccountId = this.Ticket.RelatedAccountId;
            this.mHdTicketNotice = this.Ticket.mHdTicketNotice;
            this.iHdTicketSolverOrder = this.Ticket.iHdTicketSolverOrder;
            this.sHdTicketGroup = this.Ticket.sHdTicketGroup;
            // A requester equal to the guest person means the ticket belongs to an unregistered
            // user.
            if (this.Ticket.liHdTicketUserPersonId == tPerson.GetGuestPersonId())
            {
                UnregisteredUser = true;
            }
            else
            {
                UnregisteredUser = false;
            }
        }

        public TicketEditModel() { }
        #endregion
        public int Id => TicketId;

        /// <summary>
        /// Loads basic info about Ticket
        /// </summary>
        public void LoadStuff()
        {
            customCols = Ticket.CustomColumns();
            customCols.InvalidFormat = "";
            // Only the states allowed in EditTicket mode are offered; availableStates marks the
            // current one as selected.
            states = tHdTicket.GetAvailableStates(TicketId, TicketStateModel.ChangeStateMode.EditTicket);
            availableStates = states.Select(s => new SelectListItem()
            {
                Value = s.id.ToString(),
                Text = s.LocalizedState,
                Selected = (s.id == this.TicketStateId)
            });
            impactList = tHdTicket.GetImpactList(this.Ticket.Impact);
            urgencyList = tHdTicket.GetUrgencyList(this.Ticket.Urgency);
            priorityList = tHdTicket.GetPriorityList(this.Ticket.Priority);
            slaList = tHdTicket.GetSLAList(TicketId).Select(s => new SelectListItem()
            {
                Value = s.iSlaId.ToString(),
                Text = s.LocalizedSla,
                Selected = s.iSlaId == this.Ticket.liHdTicketSlaId
            });

            // True whenever the ticket has an approval id.
            approvalInProgress = Ticket.ApprovalId.HasValue ? true : false;
            if (Ticket.InternalTargetDeadline.HasValue)
            {
                // With no internal target deadline, an empty InternalTarget is used, so the view
                // always gets an object.
                InternalTarget = new InternalTarget(Ticket.InternalTarget, Ticket.InternalTargetDeadline);
            }
            else
            {
                InternalTarget = new InternalTarget();
            }

            // A "requested for" person who differs from the requester turns the switch on and
            // preselects that person.
            if (Ticket.liHdTicketUserPersonId != Ticket.RequestedForPersonId)
            {
                RequestedForEnabled = true;
                RequestedForSuggestionHelper = Ticket.RequestedForPersonId;
            }
        }

        /// <summary>
        /// Executes field edition by model.
        /// </summary>
        public override void Execute()
        {
            // Both stored procedures run only when the requester or internal target deadline
            // changes.
            const string SP_RECALCULATE_FIRST_REACTION = "spHdTicketRecalcFirstReaction";
            const string SP_RECALCULATE_NEXT_ACTION_DEADLINE = "spHdTicketRecalcNextActionDeadline";
            using (var scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();

                var oldDeadline = Ticket.dHdTicketDeadline;

                Ticket.sHdTicket = ticketName;
                // Impact, urgency and priority can be hidden by display conditions and then post
                // back as null, which keeps the stored value.
                Ticket.Impact = sImpact != null ? int.Parse(sImpact) : Ticket.Impact;
                Ticket.Urgency = sUrgency != null ? int.Parse(sUrgency) : Ticket.Urgency;
                Ticket.Priority = sPriority != null ? int.Parse(sPriority) : Ticket.Priority;
                Ticket.liHdTicketSlaId = liHdTicketSlaId;
                Ticket.sHdTicketDeviceCode = sHdTicketDeviceCode;
                Ticket.RelatedAccountId = RelatedAccountId;
                Ticket.mHdTicketNotice = mHdTicketNotice;
                Ticket.iHdTicketSolverOrder = iHdTicketSolverOrder;
                Ticket.sHdTicketGroup = sHdTicketGroup;

                // Unregistered switches the requester to the guest person; otherwise the cached
                // requester name is refreshed from the person record, or set to null if the person
                // is not found.
                if (UnregisteredUser)
                {
                    Ticket.liHdTicketUserPersonId = tPerson.GetGuestPersonId();
                }
                else
                {
                    var person = tPerson.Get(Ticket.liHdTicketUserPersonId);
                    Ticket.sHdTicketUser = person?.sPerson;
                }

                //Process insternal target internalTarget
                bool recalcInternalTargetAlert = false;
                if (this.InternalTarget != null)
                {
                    // The internal target alert is recalculated, once the ticket is saved, whenever
                    // the deadline differs from the stored one.
                    if (this.InternalTarget.Deadline.Value != this.Ticket.InternalTargetDeadline)
                    {
                        recalcInternalTargetAlert = true;
                    }

                    // If IsSet has an empty name or an invalid deadline, the stored target is
                    // kept; if IsSet is off, both name and deadline are cleared.
                    if (InternalTarget.IsSet)
                    {
                        if (!string.IsNullOrEmpty(InternalTarget.Name) && InternalTarget.Deadline.Validate())
                        {
                            Ticket.InternalTarget = InternalTarget.Name;
                            Ticket.InternalTargetDeadline = InternalTarget.Deadline.Value;
                        }
                    }
                    else
                    {
                        Ticket.InternalTarget = null;
                        Ticket.InternalTargetDeadline = null;
                    }
                }

                // A fresh database copy, read before RequestedFor is adjusted, that
                // SaveTicketChanges compares against the modified Ticket.
                var oldTicket = tHdTicket.Get(Ticket.iHdTicketId);
                // If the switch is on with a chosen person, that person is stored. If it is off
                // and either the switch is shown or the requester changed, "requested for" falls
                // back to the requester.
                if (RequestedForEnabled && RequestedForSuggestionHelper!=null)
                    Ticket.RequestedForPersonId = RequestedForSuggestionHelper.Value;
                else if (!RequestedForEnabled && (ShowRequestedFor() || Ticket.liHdTicketUserPersonId != oldTicket.liHdTicketUserPersonId))
                {
                    if (Ticket.RequestedForPersonId != Ticket.liHdTicketUserPersonId)
                    {
                        Ticket.RequestedForPersonId = Ticket.liHdTicketUserPersonId;
                    }
                }

                // Created before saving so it can collect the changed property names, which are
                // passed to custom apps in the queued notification.
                var caa = new Mimerex.WebApp.Infrastructure.CustomAutoAction(TicketId, PersonPrincipal.CurrentPersonId);
                bool needRecalculateTimes = false;
                // Returns the names of changed properties. A changed requester or internal target
                // deadline calls for recalculating first reaction and next action deadline.
                var properties = Ticket.SaveTicketChanges(oldTicket);
                if (properties.Contains("liHdTicketUserPersonId") || properties.Contains("tHdTicket.InternalTargetDeadline"))
                {
                    //correct requester
                    needRecalculateTimes = true;
                }

                caa.AddProperty(properties);
                // Re-read after SaveTicketChanges so the columns copied below come from the
                // database rather than from this form's copy, and the full-row Update doesn't
                // overwrite them with older values.
                oldTicket = tHdTicket.Get(Ticket.iHdTicketId);
                Ticket.LastActionDate = oldTicket.LastActionDate;
                Ticket.WorkHours = oldTicket.WorkHours;
                Ticket.TravelHours = oldTicket.TravelHours;
                Ticket.TravelKm = oldTicket.TravelKm;
                Ticket.WaitingActId = oldTicket.WaitingActId;
                Ticket.FirstReactionActId = oldTicket.FirstReactionActId;
                Ticket.FirstReactionTriggeredByActId = oldTicket.FirstReactionTriggeredByActId;
                Ticket.NextActionDeadline = oldTicket.NextActionDeadline;
                Ticket.ShiftedDeadline = oldTicket.ShiftedDeadline;
                Ticket.FullTextSearch = oldTicket.FullTextSearch;
                Ticket.TopTicketAlertId = oldTicket.TopTicketAlertId;

                scope.Connection.Update(Ticket, scope.Transaction);
                if (recalcInternalTargetAlert)
                {
                    // Run after the row update so the alert is computed from the saved internal
                    // target.
                    this.Ticket.RecalcInternalTargetTicketAlert(this.Ticket.iHdTicketId, false);
                }

                if (needRecalculateTimes)
                {
                    // Both procedures run on the same connection and transaction after the update,
                    // so they see the new requester or deadline.
                    scope.Connection.Execute(SP_RECALCULATE_FIRST_REACTION, new { TicketId = Ticket.iHdTicketId }, scope.Transaction, null, System.Data.CommandType.StoredProcedure);
                    scope.Connection.Execute(SP_RECALCULATE_NEXT_ACTION_DEADLINE, new { TicketId = Ticket.iHdTicketId }, scope.Transaction, null, System.Data.CommandType.StoredProcedure);
                }

                // Custom column values are saved in the same transaction.
                customCols.UpdateValues(customCols.SaveTicketChanges());
                Ticket.UpdateRequestParticipants(Ticket,oldTicket);

                // ChangeState is called only when the posted state differs from the ticket's
                // current one.
                if (Ticket.TicketStateId != TicketStateId)
                    Ticket.ChangeState(PersonPrincipal.CurrentPersonId, TicketStateId, null,false,false,false,false,true,null,null,false,true,null);

                Mimerex.API.SD.Ticket.UpdateFts(Ticket.iHdTicketId);

                // The closure captures caa and the changed property list; it is queued on the
                // scope instead of being run directly here.
                scope.AddNotification(new Mimerex.WebApp.Infrastructure.Data.DelayedNotification.Notification(() =>
                {
                    caa.CallCustomApps(Mimerex.WebApp.Infrastructure.CustomAutoAction.Service.OnTicketChange);
                    Mimerex.API.Common.Webhook.WhenRequestFieldChanged(TicketId, PersonPrincipal.CurrentPersonId, properties);
                    Mimerex.API.AI.Assistant.UpdateTicketOnChange(TicketId, properties);
                }));
                // Commit comes last, after all saves, the state change, the full-text update and
                // queuing the notification.
                scope.CommitTransaction();
            }
        }
    }
}

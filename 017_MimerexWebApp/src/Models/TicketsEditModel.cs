/*
 * Holds the bulk-edit form for several tickets at once. The ticket-list constructor loads the
 * tickets through the base class and calls LoadStuff, which builds the option lists and the shared
 * requester data. The constructor then copies each scalar field from the first ticket and replaces
 * it with a "mixed" value (0, null, empty or -1) when any ticket differs. Execute walks the
 * selected tickets, builds a TicketEditModel for each, copies only the fields whose matching
 * *Enabled flag is set, and saves. Errors for one ticket are caught and recorded as flags, and
 * AfterEditMessage turns those flags into message keys.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD;
using Mimerex.API.SD.Exceptions;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Exceptions;
using Mimerex.WebApp.Models.Metadata;
using Mimerex.WebApp.Resources;
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net;
using ValidationException = Mimerex.API.SD.Exceptions.ValidationException;
using RequiredFieldsException = Mimerex.API.SD.Exceptions.RequiredFieldsException;



namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// Each editable field below is paired with a bool *Enabled property that shares its
    /// DisplayConditionAs key; Execute copies a value onto a ticket only when its flag is true, so
    /// an unticked field keeps each ticket's own value.
    /// </summary>
    [TicketConditionalDisplay]
    public class TicketsEditModel : TicketsActionModel
    {
        /// <summary>
        /// States that every selected ticket may move to in edit mode, built in LoadStuff by
        /// intersecting the per-ticket state lists with TicketStateEqualityComparer.
        /// </summary>
        public IEnumerable<Database.TicketState> states;

        public bool isResolved = false;
        /// <summary>
        /// Dropdown built from states; an item is preselected only when all tickets already share
        /// that state.
        /// </summary>
        public IEnumerable<SelectListItem> availableStates { get; set; }

        /// <summary>
        /// Built from the first ticket's impact only, so it does not reflect other tickets.
        /// </summary>
        public IEnumerable<SelectListItem> impactList { get; set; }

        public IEnumerable<SelectListItem> urgencyList { get; set; }

        public IEnumerable<SelectListItem> priorityList { get; set; }

        /// <summary>
        /// SLA options common to all selected tickets.
        /// </summary>
        public IEnumerable<SelectListItem> slaList { get; set; }
        /// <summary>
        /// Custom columns common to all tickets, found by repeated Intersect in LoadStuff; Execute
        /// reads its Values, so it must be filled before Execute runs.
        /// </summary>
        public CustomColumns customCols { get; set; }

        // For legacy. Because of the way how models are bound to a view, an empty field
        // with Required attribute can possibly break the binding process, so we
        // will hide user name field (for already registered users) and control its value
        // manually.
        public bool userNameIsEmpty { get; set; }

        /// <summary>
        /// Does the first changed ticket contain pending approval?
        /// </summary>
        public bool approvalInProgress { get; private set; } = false;

        /// <summary>
        /// Set to 0 by the constructor when the tickets are in different states.
        /// </summary>
        [Display(Name = nameof(Localization.State), ResourceType = typeof(Localization))]
        public int TicketStateId { get; set; }
        /// <summary>
        /// When true, Execute checks close rights, custom workflow, availability and approval for
        /// each ticket before it writes TicketStateId.
        /// </summary>
        public bool TicketStateEnabled { get; set; }

        [DisplayConditionAs(nameof(Localization.Impact))]
        [Display(Name = nameof(Localization.Impact), ResourceType = typeof(Localization))]
        public string sImpact { get; set; }

        [DisplayConditionAs(nameof(Localization.Impact))]
        public bool sImpactEnabled { get; set; }

        [DisplayConditionAs(nameof(Localization.Urgency))]
        [Display(Name = nameof(Localization.Urgency), ResourceType = typeof(Localization))]
        public string sUrgency { get; set; }

        [DisplayConditionAs(nameof(Localization.Urgency))]
        public bool sUrgencyEnabled { get; set; }

        [DisplayConditionAs(nameof(Localization.Priority))]
        [Display(Name = nameof(Localization.Priority), ResourceType = typeof(Localization))]
        public string sPriority { get; set; }

        [DisplayConditionAs(nameof(Localization.Priority))]
        public bool sPriorityEnabled { get; set; }

        /// <summary>
        /// Set to 0 by the constructor when SLAs differ, while LoadStuff uses -1 for the same case
        /// to choose the preselected list item.
        /// </summary>
        [DisplayConditionAs(nameof(TicketDetailsModel.sHdTicketSla))]
        [Display(Name = nameof(Localization.SLA), ResourceType = typeof(Localization))]
        [Required]
        public int liHdTicketSlaId { get; set; }

        [DisplayConditionAs(nameof(TicketDetailsModel.sHdTicketSla))]
        public bool liHdTicketSlaIdEnabled { get; set; }

        [Display(Name = nameof(Localization.Notes), ResourceType = typeof(Localization))]
        public string mHdTicketNotice { get; set; }

        public bool mHdTicketNoticeEnabled { get; set; }


        [Display(Name = nameof(Localization.DeviceCode), ResourceType = typeof(Localization))]
        public string sHdTicketDeviceCode { get; set; }

        public bool sHdTicketDeviceCodeEnabled { get; set; }


        [Display(Name = nameof(Localization.RelatedAccount), ResourceType = typeof(Localization))]
        [DisplayConditionAs(nameof(Localization.RelatedAccount))]
        public int? RelatedAccountId { get; set; }

        [DisplayConditionAs(nameof(Localization.RelatedAccount))]
        public bool RelatedAccountIdEnabled { get; set; }


        /// <summary>
        /// Set to null when solver orders differ.
        /// </summary>
        public int? iHdTicketSolverOrder { get; set; }

        public bool iHdTicketSolverOrderEnabled { get; set; }


        /// <summary>
        /// Set to an empty string when groups differ.
        /// </summary>
        public string sHdTicketGroup { get; set; }

        public bool sHdTicketGroupEnabled { get; set; }


        /// <summary>
        /// Filled only when the first ticket's deadline survives the comparison loop in LoadStuff;
        /// otherwise it is an empty InternalTarget.
        /// </summary>
        [Display(Name = nameof(Localization.InternalTarget), ResourceType = typeof(Localization))]
        [DisplayConditionAs(nameof(InternalTarget))]
        public InternalTarget InternalTarget { get; set; }

        [DisplayConditionAs(nameof(InternalTarget))]
        public bool InternalTargetEnabled { get; set; }

        /// <summary>
        /// LoadStuff sets this to true when any requester of the selected tickets is a guest.
        /// </summary>
        [Display(Name = nameof(Localization.UnregisteredUser), ResourceType = typeof(Localization))]
        public bool UnregisteredUser { get; set; }

        /// <summary>
        /// Cleared in LoadStuff when requested-for persons differ or when the common one equals the
        /// requester.
        /// </summary>
        [Display(Name = nameof(Localization.RequestedForLong), ResourceType = typeof(Localization))]
        public bool RequestedForEnabled { get; set; }

        /// <summary>
        /// The requested-for person id shared by all tickets, or null when they differ or when it
        /// equals the requester.
        /// </summary>
        public int? RequestedForSuggestionHelper { get; set; }

        /// <summary>
        /// Reads liHdTicketUserPersonId.Value, so it throws InvalidOperationException if that id is
        /// null; a mixed requester is passed as -1.
        /// </summary>
        public bool ShowRequestedFor()
        {
            return tPerson.IsPersonTicketRequesterAuthority(liHdTicketUserPersonId.Value);
        }

        public bool liHdTicketUserPersonIdEnabled { get; set; }


        /// <summary>
        /// Section ids of the tickets that have a section, joined with ", "; tickets without a
        /// section are skipped.
        /// </summary>
        public string SectionIds { get; set; }
        /// <summary>
        /// Requester person ids of all tickets, joined with ", " and duplicates kept, e.g. "4, 4,
        /// 9".
        /// </summary>
        public string RequesterIds { get; set; }

        /// <summary>
        /// The common section id, or -1 when sections differ or any ticket has none.
        /// </summary>
        public int? SectionId { get; set; }
        /// <summary>
        /// Always the first ticket's requester, even when the tickets have different requesters.
        /// </summary>
        public tPerson RequesterPerson { get; set; }

        // merged sPersonEmail
        public string sPersonEmail { get; set; }

        // merged Email2
        public string Email2 { get; set; }

        /// <summary>
        /// -1 when the requesters differ or when the form is for an unregistered user; Execute then
        /// assigns the guest person.
        /// </summary>
        public int? liHdTicketUserPersonId { get; set; }

        // merged sHdTicketUser
        public string sHdTicketUser { get; set; }

        // merged UserEmail2
        public string UserEmail2 { get; set; }

        // merged sHdTicketUserPhone
        public string sHdTicketUserPhone { get; set; }

        // merged UserPhone2
        public string UserPhone2 { get; set; }

        // merged sHdTicketUserMobile
        public string sHdTicketUserMobile { get; set; }

        // merged sHdTicketUserCompany
        public string sHdTicketUserCompany { get; set; }

        // merged sHdTicketUserDepartment
        public string sHdTicketUserDepartment { get; set; }

        // merged sHdTicketUserOffice
        public string sHdTicketUserOffice { get; set; }

        // merged sHdTicketUserWorkPosition
        public string sHdTicketUserWorkPosition { get; set; }

        // merged mHdTicketUserContact
        public string mHdTicketUserContact { get; set; }

        /// <summary>
        /// Set by Execute when a required-field or validation error stops a ticket's edit.
        /// </summary>
        public bool ShowTicketStateCannotBeChangedMessage { get; set; }

        /// <summary>
        /// Set by Execute when the user may not edit a ticket or a CustomHttpException is thrown.
        /// </summary>
        public bool ShowTicketCannotBeChangedMessage { get; set; }

        /// <summary>
        /// Account of the common requester person, or 0 when there is none or it has no account.
        /// </summary>
        public int liHdTicketUserAccountId { get; set; }

        /// <summary>
        /// Does not call LoadStuff, so the option lists, states and customCols stay unset after
        /// this constructor.
        /// </summary>
        public TicketsEditModel()
        {
            ShowTicketStateCannotBeChangedMessage = false;
        }

        public string Ids => TicketIds;

        /// <summary>
        /// Loads only tickets that are not removed; First() and TicketList[0] below throw when that
        /// list is empty.
        /// </summary>
        public TicketsEditModel(string ticketIds) : base(ticketIds, FillTicketList.OnlyNotRemoved)
        {
            ShowTicketStateCannotBeChangedMessage = false;

            // Runs before the scalar fields are set; it reads UnregisteredUser, which this
            // constructor has not touched, while the TicketStateId and SLA values below do not
            // depend on it.
            LoadStuff();
            // The pattern repeats for each field: take the first ticket's value, then keep it only
            // if All tickets match, e.g. states 3, 3, 5 give TicketStateId 0.
            TicketStateId = TicketList.Select(m => m.TicketStateId).First();
            TicketStateId = TicketList.All(x => x.TicketStateId == TicketStateId) ? TicketStateId : 0;



            sImpact = TicketList.Select(m => m.Impact.ToString()).First();
            sImpact = TicketList.All(x => x.Impact.ToString() == sImpact) ? sImpact : null;

            sUrgency = TicketList.Select(m => m.Urgency.ToString()).First();
            sUrgency = TicketList.All(x => x.Urgency.ToString() == sUrgency) ? sUrgency : string.Empty;
            // Indexing with [0] has the same effect as First() here; mixed priorities give an
            // empty string.
            sPriority = TicketList[0].Priority.ToString();
            sPriority = TicketList.All(x => x.Priority.ToString() == sPriority) ? sPriority : string.Empty;

            // SLA ids 2, 2, 2 keep 2, while 2, 7 give 0.
            liHdTicketSlaId = TicketList.Select(m => m.liHdTicketSlaId).First();
            liHdTicketSlaId = TicketList.All(x => x.liHdTicketSlaId == liHdTicketSlaId) ? liHdTicketSlaId : 0;

            sHdTicketDeviceCode = TicketList.Select(m => m.sHdTicketDeviceCode).First();
            sHdTicketDeviceCode = TicketList.All(x => x.sHdTicketDeviceCode == sHdTicketDeviceCode) ? sHdTicketDeviceCode : string.Empty;

            RelatedAccountId = TicketList.Select(m => m.RelatedAccountId).First();
            RelatedAccountId = TicketList.All(x => x.RelatedAccountId == RelatedAccountId) ? RelatedAccountId : null;

            mHdTicketNotice = TicketList.Select(m => m.mHdTicketNotice).First();
            mHdTicketNotice = TicketList.All(x => x.mHdTicketNotice == mHdTicketNotice) ? mHdTicketNotice : string.Empty;

            iHdTicketSolverOrder = TicketList.Select(m => m.iHdTicketSolverOrder).First();
            iHdTicketSolverOrder = TicketList.All(x => x.iHdTicketSolverOrder == iHdTicketSolverOrder) ? iHdTicketSolverOrder : null;

            sHdTicketGroup = TicketList.Select(m => m.sHdTicketGroup).First();
            sHdTicketGroup = TicketList.All(x => x.sHdTicketGroup == sHdTicketGroup) ? sHdTicketGroup : string.Empty;
        }

        /// <summary>
        /// Computes the values shared by all selected tickets: custom columns, states, impact,
        /// urgency, priority and SLA lists, internal target, requester data, requested-for,
        /// sections and the guest flag.
        /// </summary>
        public void LoadStuff()
        {
            // The first ticket is also intersected with itself in the loop, which leaves the set
            // unchanged.
            customCols = TicketList[0].CustomColumns();
            foreach (tHdTicket ticket in TicketList)
            {
                customCols = customCols.Intersect(ticket.CustomColumns());
            }
            // Clears any format error text carried over from the per-ticket columns.
            customCols.InvalidFormat = "";

            // Tickets with the first ticket's id are skipped, so the first list is not fetched
            // again.
            states = tHdTicket.GetAvailableStates(TicketList[0].iHdTicketId, TicketStateModel.ChangeStateMode.EditTicket);
            foreach (tHdTicket ticket in TicketList)
            {
                if (ticket.iHdTicketId != TicketList[0].iHdTicketId)
                {
                    states = states.Intersect(tHdTicket.GetAvailableStates(ticket.iHdTicketId, TicketStateModel.ChangeStateMode.EditTicket), new TicketStateEqualityComparer());
                }

            }
            // Recomputed locally so the preselected state does not depend on the constructor
            // having already set TicketStateId.
            int ticketStateId = TicketList.First().TicketStateId;
            ticketStateId = TicketList.All(x => x.TicketStateId == ticketStateId) ? ticketStateId : 0;
            availableStates = states
                .Select(s => new SelectListItem() { Value = s.id.ToString(), Text = s.LocalizedState, Selected = (s.id == ticketStateId) });


            this.impactList = tHdTicket.GetImpactList(this.TicketList[0].Impact);
            this.urgencyList = tHdTicket.GetUrgencyList(this.TicketList[0].Urgency);

            // -1 marks mixed priorities, so the Selected test compares each item's value with "-1"
            // instead of a real priority.
            int? liHdTicketPriorityId = TicketList.First().Priority;
            liHdTicketPriorityId = TicketList.All(x => x.Priority == liHdTicketPriorityId) ? liHdTicketPriorityId : -1;
            this.priorityList = tHdTicket.GetPriorityList(TicketList.First().Priority)
                    .Select(s => new SelectListItem() { Value = s.Value, Text = s.Text, Selected = (s.Value == liHdTicketPriorityId.ToString()) });

            // Same skip-the-first-id intersection as for states, using tSlaEqualityComparer to
            // match SLAs.
            var slaList = tHdTicket.GetSLAList(TicketList[0].iHdTicketId);
            foreach (tHdTicket ticket in TicketList)
            {
                if (ticket.iHdTicketId != TicketList[0].iHdTicketId)
                {
                    slaList = slaList.Intersect(tHdTicket.GetSLAList(ticket.iHdTicketId), new tSlaEqualityComparer());
                }
            }
            // -1 for mixed SLAs means an item is preselected only when all tickets share one SLA.
            int liHdTicketSlaId = TicketList.First().liHdTicketSlaId;
            liHdTicketSlaId = TicketList.All(x => x.liHdTicketSlaId == liHdTicketSlaId) ? liHdTicketSlaId : -1;
            this.slaList = slaList
                    .Select(s => new SelectListItem() { Value = s.iSlaId.ToString(), Text = s.LocalizedSla, Selected = s.iSlaId == liHdTicketSlaId });

            // The loop stops at the first ticket that differs; a text mismatch clears only the
            // text and skips the deadline check for later tickets, so a non-null first deadline
            // still produces an InternalTarget with null text.
            string internalTarget = TicketList[0].InternalTarget;
            DateTime? internalTargetDeadline = TicketList[0].InternalTargetDeadline;
            foreach (var ticket in TicketList)
            {
                if (internalTarget != ticket.InternalTarget)
                {
                    internalTarget = null;
                    break;
                }

                DateTime? it2 = internalTargetDeadline,
                          it3 = ticket.InternalTargetDeadline;

                // True when one deadline is set and the other is not, or both are set and differ;
                // false when both are null, e.g. null vs null passes, while 10:00 vs null or 10:00
                // vs 11:00 clears the deadline.
                if (it2.HasValue != it3.HasValue ? true
                        : it2.HasValue ? it2.GetValueOrDefault() != it3.GetValueOrDefault()
                            : false)
                {
                    internalTargetDeadline = null;
                    break;
                }
            }
            // Without a common deadline, the form shows an empty internal target.
            if (internalTargetDeadline.HasValue)
            {
                this.InternalTarget = new InternalTarget(internalTarget, internalTargetDeadline);
            }
            else
            {
                this.InternalTarget = new InternalTarget();
            }

            // Both emails come from the first requester and are cleared when any ticket has a
            // different requester person.
            sPersonEmail = TicketList[0].RequesterPerson.sPersonEmail;
            Email2 = TicketList[0].RequesterPerson.Email2;
            this.RequesterPerson = TicketList[0].RequesterPerson;

            foreach (var ticket in TicketList)
            {
                if (ticket.RequesterPerson.iPersonId != this.RequesterPerson.iPersonId)
                {
                    sPersonEmail = null;
                    Email2 = null;
                    break;
                }
            }

            // An unregistered form keeps no person id: -1 selects the guest in Execute, and
            // account 0 means none.
            if (UnregisteredUser)
            {
                liHdTicketUserPersonId = -1;
                liHdTicketUserAccountId = 0;
            }
            else
            {
                liHdTicketUserPersonId = TicketList[0].liHdTicketUserPersonId;
                foreach (var ticket in TicketList)
                {
                    if (ticket.liHdTicketUserPersonId != liHdTicketUserPersonId)
                    {
                        liHdTicketUserPersonId = -1;
                        break;
                    }
                }

                // A null liAccountId on the person falls back to 0 through ??.
                liHdTicketUserAccountId = (liHdTicketUserPersonId == -1
                    ? 0
                    : tPerson.Get(liHdTicketUserPersonId.Value).liAccountId)
                    ?? 0;
            }

            // This and the following loops use the same rule: copy the first ticket's requester
            // field and set it to null at the first ticket that differs.
            sHdTicketUser = TicketList[0].sHdTicketUser;
            foreach (var ticket in TicketList)
            {
                if (ticket.sHdTicketUser != sHdTicketUser)
                {
                    sHdTicketUser = null;
                    break;
                }
            }

            UserEmail2 = TicketList[0].UserEmail2;
            foreach (var ticket in TicketList)
            {
                if (ticket.UserEmail2 != UserEmail2)
                {
                    UserEmail2 = null;
                    break;
                }
            }

            sHdTicketUserPhone = TicketList[0].sHdTicketUserPhone;
            foreach (var ticket in TicketList)
            {
                if (ticket.sHdTicketUserPhone != sHdTicketUserPhone)
                {
                    sHdTicketUserPhone = null;
                    break;
                }
            }

            UserPhone2 = TicketList[0].UserPhone2;
            foreach (var ticket in TicketList)
            {
                if (ticket.UserPhone2 != UserPhone2)
                {
                    UserPhone2 = null;
                    break;
                }
            }

            sHdTicketUserMobile = TicketList[0].sHdTicketUserMobile;
            foreach (var ticket in TicketList)
            {
                if (ticket.sHdTicketUserMobile != sHdTicketUserMobile)
                {
                    sHdTicketUserMobile = null;
                    break;
                }
            }

            sHdTicketUserCompany = TicketList[0].sHdTicketUserCompany;
            foreach (var ticket in TicketList)
            {
                if (ticket.sHdTicketUserCompany != sHdTicketUserCompany)
                {
                    sHdTicketUserCompany = null;
                    break;
                }
            }

            sHdTicketUserDepartment = TicketList[0].sHdTicketUserDepartment;
            foreach (var ticket in TicketList)
            {
                if (ticket.sHdTicketUserDepartment != sHdTicketUserDepartment)
                {
                    sHdTicketUserDepartment = null;
                    break;
                }
            }

            sHdTicketUserOffice = TicketList[0].sHdTicketUserOffice;
            foreach (var ticket in TicketList)
            {
                if (ticket.sHdTicketUserOffice != sHdTicketUserOffice)
                {
                    sHdTicketUserOffice = null;
                    break;
                }
            }

            sHdTicketUserWorkPosition = TicketList[0].sHdTicketUserWorkPosition;
            foreach (var ticket in TicketList)
            {
                if (ticket.sHdTicketUserWorkPosition != sHdTicketUserWorkPosition)
                {
                    sHdTicketUserWorkPosition = null;
                    break;
                }
            }

            mHdTicketUserContact = TicketList[0].mHdTicketUserContact;
            foreach (var ticket in TicketList)
            {
                if (ticket.mHdTicketUserContact != mHdTicketUserContact)
                {
                    mHdTicketUserContact = null;
                    break;
                }
            }

            // Requested-for stays enabled only when all tickets name the same person, or all name
            // none.
            this.RequestedForSuggestionHelper = TicketList[0].RequestedForPersonId;
            this.RequestedForEnabled = true;
            foreach (var ticket in TicketList)
            {
                if (ticket.RequestedForPersonId != RequestedForSuggestionHelper)
                {
                    RequestedForSuggestionHelper = null;
                    RequestedForEnabled = false;
                    break;
                }
            }
            // Naming the requester as requested-for adds nothing, so the suggestion is dropped and
            // the field disabled.
            if (RequestedForSuggestionHelper != null && RequestedForSuggestionHelper == liHdTicketUserPersonId)
            {
                RequestedForSuggestionHelper = null;
                RequestedForEnabled = false;
            }

            SectionIds = string.Join(", ", TicketList.Where(s => s.Section != null).Select(p => p.Section.iHdSectionId));

            // Enumerated twice, once for the join and once for the guest check.
            var requesterIds = TicketList.Select(p => p.RequesterPerson.iPersonId);

            RequesterIds = string.Join(", ", requesterIds);

            // An earlier true value is kept; only a false value is replaced by the guest check.
            if (UnregisteredUser == false)
            {
                UnregisteredUser = tPerson.IsAnyoneGuest(requesterIds);
            }

            // If the first ticket has no section, SectionId starts as null, and the first loop
            // pass sets it to -1 because that ticket's Section is null.
            SectionId = TicketList[0].Section?.iHdSectionId;
            foreach (var ticket in TicketList)
            {
                if (ticket.Section == null || ticket.Section.iHdSectionId != SectionId)
                {
                    SectionId = -1;
                    break;
                }
            }
        }

        /// <summary>
        /// Applies the form to each ticket separately; a failure on one ticket sets a flag and the
        /// loop continues, so tickets already saved stay changed.
        /// </summary>
        public override void Execute()
        {
            foreach (var oneTicket in TicketList)
            {
                try
                {
                    // Loads the ticket's current values; fields that are not enabled keep these
                    // values when it executes.
                    var editModel = new TicketEditModel(oneTicket.iHdTicketId);
                    // Thrown as Forbidden and caught below, which sets
                    // ShowTicketCannotBeChangedMessage and skips this ticket.
                    if (!editModel.Ticket.CanEdit(PersonPrincipal.CurrentPersonId))
                    {
                        throw new CustomHttpException(HttpStatusCode.Forbidden);
                    }
                    // Holds this ticket's own state id with the same name as the chosen state,
                    // used when the chosen id is not available for this ticket.
                    int overridingState = 0;
                    if (TicketStateEnabled)
                    {
                        // Moving to a state with close behaviour is refused when the current
                        // person may not close this ticket.
                        if (TicketStateId != editModel.TicketStateId
                            && Mimerex.API.SD.TicketState.GetById(TicketStateId).TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.Close
                            && !tHdTicket.CanPersonCloseTicket(editModel.TicketId, PersonPrincipal.CurrentPersonId))
                        {
                            throw new ValidationException("close");
                        }

                        // Tickets whose section defines a custom workflow URL cannot change state
                        // here.
                        if (TicketStateId != editModel.TicketStateId
                            && !string.IsNullOrWhiteSpace(editModel.Ticket.Section.sHdSectionHdTicketCustomWorkflowUrl))
                        {
                            throw new ValidationException("workflow");
                        }
                        // Only positive ids are checked for availability; a mixed state of 0 skips
                        // this check.
                        if (TicketStateId > 0)
                        {
                            // Chosen state not offered for this ticket: look up a same-named state
                            // for it, e.g. state 12 named "Open" may map to this ticket's own
                            // "Open" with id 30.
                            if (!tHdTicket.GetAvailableStates(editModel.TicketId, TicketStateModel.ChangeStateMode.EditTicket)
                                    .Select(m => m.id)
                                    .Contains(TicketStateId))
                            {
                                Mimerex.API.Common.Model.Database.TicketState state = Mimerex.API.SD.TicketState.GetById(TicketStateId);
                                overridingState = Mimerex.API.SD.TicketState.GetByName(state._TicketState, editModel.TicketId).id;
                                if (overridingState == 0)
                                {
                                    // not allowed to save a ticket with state not allowed
                                    throw new ValidationException(nameof(Localization.TicketStateChangedDuringAction));
                                }
                            }
                        }

                        // A pending approval blocks any change to this ticket's state.
                        if (tHdTicket.ApprovalInProgress(editModel.TicketId) && editModel.Ticket.TicketStateId != this.TicketStateId)
                        {
                            throw new ValidationException(nameof(Localization.ApprovalChangedDuringAction));
                        }
                    }
                    // The name-mapped state takes precedence over the chosen id.
                    if (TicketStateEnabled && overridingState > 0)
                    {
                        editModel.TicketStateId = overridingState;
                    }
                    else if (TicketStateEnabled)
                    {
                        editModel.TicketStateId = TicketStateId;
                    }
                    if (sImpactEnabled)
                    {
                        editModel.sImpact = sImpact;
                    }
                    if (sUrgencyEnabled)
                    {
                        editModel.sUrgency = sUrgency;
                    }
                    if (sPriorityEnabled)
                    {
                        editModel.sPriority = sPriority;
                    }
                    if (liHdTicketSlaIdEnabled)
                    {
                        editModel.liHdTicketSlaId = liHdTicketSlaId;
                    }
                    if (mHdTicketNoticeEnabled)
                    {
                        editModel.mHdTicketNotice = mHdTicketNotice;
                    }
                    if (sHdTicketDeviceCodeEnabled)
                    {
                        editModel.sHdTicketDeviceCode = sHdTicketDeviceCode;
                    }
                    if (RelatedAccountIdEnabled)
                    {
                        editModel.RelatedAccountId = RelatedAccountId;
                    }
                    if (iHdTicketSolverOrderEnabled)
                    {
                        editModel.iHdTicketSolverOrder = iHdTicketSolverOrder;
                    }
                    if (sHdTicketGroupEnabled)
                    {
                        editModel.sHdTicketGroup = sHdTicketGroup;
                    }

                    // Closed tickets keep their internal target even when this field is enabled.
                    if (this.InternalTargetEnabled)
                    {
                        if (oneTicket.ClosedDate == null)
                        {
                            editModel.InternalTarget = this.InternalTarget;
                        }
                    }

                    // Requester data are written as one block, overwriting all requester fields
                    // including ones the form left null.
                    if (liHdTicketUserPersonIdEnabled)
                    {
                        editModel.UnregisteredUser = UnregisteredUser;
                        // A positive id uses that person; -1 from mixed or unregistered requesters
                        // uses the guest person.
                        if (liHdTicketUserPersonId > 0)
                        {
                            editModel.Ticket.RequesterPerson = tPerson.Get(liHdTicketUserPersonId.Value);
                        }
                        else
                        {
                            editModel.Ticket.RequesterPerson = tPerson.GetGuest();
                        }
                        editModel.Ticket.sHdTicketUserEmail = sPersonEmail;
                        // An unregistered requester keeps the typed name; otherwise the person's
                        // own name is used.
                        editModel.Ticket.sHdTicketUser = UnregisteredUser ? sHdTicketUser : editModel.Ticket.RequesterPerson?.sPerson;
                        editModel.Ticket.UserEmail2 = UserEmail2;
                        editModel.Ticket.sHdTicketUserPhone = sHdTicketUserPhone;
                        editModel.Ticket.UserPhone2 = UserPhone2;
                        editModel.Ticket.sHdTicketUserMobile = sHdTicketUserMobile;
                        editModel.Ticket.sHdTicketUserCompany = sHdTicketUserCompany;
                        editModel.Ticket.sHdTicketUserDepartment = sHdTicketUserDepartment;
                        editModel.Ticket.sHdTicketUserOffice = sHdTicketUserOffice;
                        editModel.Ticket.sHdTicketUserWorkPosition = sHdTicketUserWorkPosition;
                        editModel.Ticket.mHdTicketUserContact = mHdTicketUserContact;
                        // A suggestion is applied only when that person has an SLA in this
                        // ticket's section; otherwise the ticket's requested-for settings are not
                        // changed.
                        if (RequestedForEnabled)
                        {
                            if (RequestedForSuggestionHelper != null && tPerson.HasAnySla(RequestedForSuggestionHelper.Value, editModel.Ticket.Section.iHdSectionId))
                            {
                                editModel.RequestedForEnabled = true;
                                editModel.RequestedForSuggestionHelper = RequestedForSuggestionHelper.Value;
                            }
                        }
                        else if (RequestedForEnabled == false && liHdTicketUserPersonIdEnabled == true)
                        {
                            editModel.RequestedForEnabled = false;
                        }
                    }

                    // Enabled common columns are matched to this ticket's columns by sColumn, and
                    // the first matching column takes the value.
                    foreach ((var v, int i) in customCols.Values.Select((x, i) => (x, i)))
                    {
                        if (v.ValueEnabled == true)
                        {
                            for (int j = 0; j < editModel.customCols.Values.Count(); j++)
                            {
                                if (editModel.customCols.Values.ElementAt(j).Column.sColumn == v.Column.sColumn)
                                {
                                    editModel.customCols.Values.ElementAt(j).Value = v.Value;
                                    break;
                                }
                            }
                        }
                    }

                    // Saves this ticket; required-field or validation errors it throws are handled
                    // by the catch blocks below.
                    editModel.Execute();
                }
                catch (RequiredFieldsException)
                {
                    ShowTicketStateCannotBeChangedMessage = true;
                }
                catch (ValidationException)
                {
                    ShowTicketStateCannotBeChangedMessage = true;
                }
                catch (CustomHttpException)
                {
                    ShowTicketCannotBeChangedMessage = true;
                }
            }
        }
        /// <summary>
        /// Returns the keys of the recorded failures, joined by commas, e.g.
        /// "showTicketStateCannotBeChangedMessage,showTicketCannotBeChangedMessage", or an empty
        /// string when nothing failed.
        /// </summary>
        public string AfterEditMessage()
        {
            List<string> messages = new List<string>();

            if (ShowTicketStateCannotBeChangedMessage)
            {
                messages.Add("showTicketStateCannotBeChangedMessage");
            }

            if (ShowTicketCannotBeChangedMessage)
            {
                messages.Add("showTicketCannotBeChangedMessage");
            }


            return string.Join(",", messages);
        }

    }

}

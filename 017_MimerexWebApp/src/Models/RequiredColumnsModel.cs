/*
 * Decides which ticket fields a state change or section move requires, preloads them from the
 * ticket, validates that they are filled and writes only those fields back. The shared Required
 * list drives every step: RequiredColumns fills it; LoadStuff uses it to keep only the required
 * custom column values and to build the impact, urgency and priority lists; CheckRequiredColumns
 * and Execute check the posted fields against it. Execute must run before UpdateTicket or
 * UpdateTicketMoveRequest on the same instance, because it sets the private RecalcNextTarget flag
 * those methods read. Both update methods save the ticket through the caller's connection and
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Metadata;
using Dapper.Contrib.Extensions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using Resx = Mimerex.WebApp.Resources.Modules.RequiredColumns;
using Mimerex.WebApp.Models.Exceptions;

namespace Mimerex.WebApp.Models {
    public class RequiredColumnsModel : TicketActionModel {
        /// <summary>
        /// Filled by appending only and never cleared, so calling RequiredColumns twice can add a
        /// column twice; the Any checks and the break in GetRequiredCustomValues give the same
        /// result either way.
        /// </summary>
        public List<tColumn> Required { get; set; } = new List<tColumn>();
        public RequiredColumnsModel() { }
        /// <summary>
        /// Copies the ticket's current values into the editable fields, so the form opens with
        /// them. It reads this.Ticket with no null check, so a ticket must be present here.
        /// </summary>
        public RequiredColumnsModel(int ticketId) : base(ticketId) {
            DateTime? deadline;
            // An internal target with its name and deadline is built only when a deadline is
            // stored; otherwise an empty one is used.
            if (this.Ticket.InternalTargetDeadline.HasValue) {
                InternalTarget = new InternalTarget(this.Ticket.InternalTarget, this.Ticket.InternalTargetDeadline);
            } else {
                InternalTarget = new InternalTarget();
            }
            RelatedAccountId = this.Ticket.RelatedAccountId;
            this.sHdTicketDeviceCode = this.Ticket.sHdTicketDeviceCode;
            // Impact, urgency and priority are kept as strings for the select lists; Execute turns
            // them back into numbers with int.Parse.
            this.sImpact = this.Ticket.Impact.ToString();
            this.sUrgency = this.Ticket.Urgency.ToString();
            this.sPriority = this.Ticket.Priority.ToString();
            this.iHdTicketSolverOrder = this.Ticket.iHdTicketSolverOrder;
            this.sHdTicketGroup = this.Ticket.sHdTicketGroup;
            deadline = this.Ticket.dHdTicketDeadline;
            // With no stored deadline, the SLA-based deadline is offered instead, so the form
            // never starts with an empty deadline while the SLA supplies one.
            if (!deadline.HasValue) {
                deadline = this.Ticket.GetDeadlineAcordingSLA();
            }
            this.Deadline = new CustomDateTimeModel(deadline, true, false);
            this.Objects = TicketNode.GetNodesInCommaString(ticketId);
        }
        [Display(Name = "InternalTarget", ResourceType = typeof(Mimerex.WebApp.Resources.Localization))]
        [DisplayConditionAs(nameof(InternalTarget))]
        public InternalTarget InternalTarget { get; set; }
        [Display(Name = nameof(Resx.DeviceCode), ResourceType = typeof(Mimerex.WebApp.Resources.Localization))]
        public string sHdTicketDeviceCode { get; set; }

        /// <summary>
        /// comma separated IDs for objects
        /// </summary>
        public string Objects { get; set; }
        [Display(Name = "RelatedAccount", ResourceType = typeof(Mimerex.WebApp.Resources.Localization))]
        [DisplayConditionAs(nameof(RelatedAccount))]
        public int? RelatedAccountId { get; set; }
        [DisplayConditionAs(nameof(tinHdTicketImpact.Impact))]
        [Display(Name = "Impact", ResourceType = typeof(Mimerex.WebApp.Resources.Localization))]
        public string sImpact { get; set; }
        [DisplayConditionAs(nameof(tinHdTicketUrgency.Urgency))]
        [Display(Name = "Urgency", ResourceType = typeof(Mimerex.WebApp.Resources.Localization))]
        public string sUrgency { get; set; }
        [DisplayConditionAs(nameof(tinHdTicketPriority.Priority))]
        [Display(Name = "Priority", ResourceType = typeof(Mimerex.WebApp.Resources.Localization))]
        public string sPriority { get; set; }
        public bool DontNotifyUser { get; set; }
        public int? iHdTicketSolverOrder { get; set; }
        public string sHdTicketGroup { get; set; }
        /// <summary>
        /// Private, so model binding cannot set it; Execute sets it only when the internal target
        /// deadline actually changed.
        /// </summary>
        private bool RecalcNextTarget { get; set; }
        /// <summary>
        /// Execute sets this to true when the deadline column is required and never sets it back to
        /// false; a value posted by the form is kept.
        /// </summary>
        public bool ChangeDeadline { get; set; }
        public CustomDateTimeModel Deadline { get; set; }
        public IEnumerable<SelectListItem> ImpactList { get; set; }
        public IEnumerable<SelectListItem> UrgencyList { get; set; }
        public IEnumerable<SelectListItem> PriorityList { get; set; }
        public CustomColumns CustomCols { get; set; }
        public CustomColumns OldCustomCols { get; set; }


        /// <summary>
        /// Uses sectionId when given, otherwise the ticket's own section; with sectionId given the
        /// ticket is not read, which lets LoadStuff(int) work without a ticket.
        /// </summary>
        public void RequiredColumns(TicketStateBehavior.BehaviorId id, int? sectionId = null) {
            int section = sectionId ?? this.Ticket.liHdTicketHdSectionId;
            var type = tHdSection.GetType(section);
            var columns = type.RequiredColumns(id);
            foreach (var column in columns) {
                Required.Add(column);
            }
        }

        /// <summary>
        /// Same as the overload above, but takes the required columns from the ticket type by state
        /// id.
        /// </summary>
        public void RequiredColumns(int id) {
            var columns = TicketType.RequiredColumnsByStateId(id);
            foreach (var column in columns) {
                Required.Add(column);
            }
        }

        /// <summary>
        /// Copies a posted field onto the ticket only when a required column's sColumn equals the
        /// ticket property name, compared ordinally and case-sensitively. For example, a required
        /// column "Impact" with sImpact "3" sets Ticket.Impact to 3. An empty or non-numeric
        /// sImpact makes int.Parse throw, so CheckRequiredColumns should run first.
        /// </summary>
        public override void Execute() {
            if (this.Ticket == null) {
                throw new TicketNotFoundException(TicketId);
            }

            if (Required.Any(i => string.Equals(i.sColumn, nameof(tHdTicket.dHdTicketDeadline)))) {
                ChangeDeadline = true;
            }
            if (Required.Any(i => string.Equals(i.sColumn, nameof(tHdTicket.InternalTarget)))) {
                this.Ticket.InternalTarget = this.InternalTarget.Name;
                // Compared before the assignment below; after the overwrite a change could no
                // longer be seen.
                if (this.Ticket.InternalTargetDeadline != this.InternalTarget.Deadline.Value) {
                    RecalcNextTarget = true;
                }
                this.Ticket.InternalTargetDeadline = this.InternalTarget.Deadline.Value;
            }
            if (Required.Any(i => string.Equals(i.sColumn, nameof(tHdTicket.RelatedAccountId)))) {
                this.Ticket.RelatedAccountId = RelatedAccountId;
            }
            if (Required.Any(i => string.Equals(i.sColumn, nameof(tHdTicket.sHdTicketDeviceCode)))) {
                this.Ticket.sHdTicketDeviceCode = sHdTicketDeviceCode;
            }
            if (Required.Any(i => string.Equals(i.sColumn, nameof(tHdTicket.Impact)))) {
                this.Ticket.Impact = int.Parse(sImpact);
            }
            if (Required.Any(i => string.Equals(i.sColumn, nameof(tHdTicket.Urgency)))) {
                this.Ticket.Urgency = int.Parse(sUrgency);
            }
            if (Required.Any(i => string.Equals(i.sColumn, nameof(tHdTicket.Priority)))) {
                this.Ticket.Priority = int.Parse(sPriority);
            }
            if (Required.Any(i => string.Equals(i.sColumn, nameof(tHdTicket.iHdTicketSolverOrder)))) {
                this.Ticket.iHdTicketSolverOrder = iHdTicketSolverOrder;
            }
            if (Required.Any(i => string.Equals(i.sColumn, nameof(tHdTicket.sHdTicketGroup)))) {
                this.Ticket.sHdTicketGroup = sHdTicketGroup;
            }
            // The object links are synced from the comma-separated IDs right here through
            // TicketNode, not through the ticket entity that UpdateTicket saves later.
            if (Required.Any(i => string.Equals(i.sColumn, nameof(Objects)))) {
                TicketNode.CreateAndRemoveNonExistingNodes(Ticket.iHdTicketId, Objects);
            }
        }

        /// <summary>
        /// SaveTicketChanges runs before the Update, and its result is returned; custom column
        /// changes are not part of that result. The stored custom values, limited to the required
        /// ones, serve as the old values that CustomCols is compared against, so CustomCols must be
        /// set by LoadStuff or model binding before this call.
        /// </summary>
        public IEnumerable<string> UpdateTicket(WebApp.Infrastructure.Data.ScopeInfo scope) {
            var changes = this.Ticket.SaveTicketChanges();
            scope.Connection.Update(this.Ticket, scope.Transaction);
            OldCustomCols = new CustomColumns();
            OldCustomCols.Values = GetRequiredCustomValues(this.Ticket.CustomColumns());
            CustomCols.UpdateValues(CustomCols.SaveTicketChanges(OldCustomCols));
            if (RecalcNextTarget) {
                this.Ticket.RecalcInternalTargetTicketAlert(this.Ticket.iHdTicketId, true);
            }
            if (ChangeDeadline) {
                // The deadline change goes through the API's Ticket.ChangeDeadline, not through
                // the scope's connection and transaction.
                Mimerex.API.SD.Ticket.ChangeDeadline(this.TicketId, this.Deadline.Value);
            }
            return changes;
        }

        /// <summary>
        /// Like UpdateTicket, but the custom columns are taken for the target section, so the old
        /// values match the columns of the section the ticket moves into.
        /// </summary>
        public IEnumerable<string> UpdateTicketMoveRequest(WebApp.Infrastructure.Data.ScopeInfo scope, int sectionId) {
            var changes = this.Ticket.SaveTicketChanges();
            scope.Connection.Update(this.Ticket, scope.Transaction);
            OldCustomCols = new CustomColumns(true, this.Ticket.iHdTicketId, sectionId);
            OldCustomCols.Values = GetRequiredCustomValues(new CustomColumns(true, this.Ticket.iHdTicketId, sectionId));
            // The posted CustomCols is given the ticket id, so UpdateValues writes to this ticket.
            CustomCols.Id = this.Ticket.iHdTicketId;
            CustomCols.UpdateValues(CustomCols.SaveTicketChanges(OldCustomCols));
            if (RecalcNextTarget) {
                this.Ticket.RecalcInternalTargetTicketAlert(this.Ticket.iHdTicketId, true);
            }
            if (ChangeDeadline) {
                Mimerex.API.SD.Ticket.ChangeDeadline(this.TicketId, this.Deadline.Value);
            }
            return changes;
        }

        /// <summary>
        /// Keeps the values whose column title equals a required column's sTitle, using
        /// culture-sensitive, case-sensitive string.Compare; this matches by title, unlike the
        /// sColumn checks elsewhere. The break stops a value from being added twice when Required
        /// holds duplicates. Each kept value is changed in place to Required = true. An empty
        /// Required list gives an empty result.
        /// </summary>
        public IEnumerable<ColumnValue> GetRequiredCustomValues(CustomColumns columns) {
            var result = new List<ColumnValue>();
            foreach (var value in columns.GetValues()) {
                foreach (var required in Required) {
                    if (string.Compare(value.Column.sTitle, required.sTitle) == 0) {
                        result.Add(value);
                        break;
                    }
                }
            }
            result.ForEach(x => { x.Required = true; });
            return result;
        }

        /// <summary>
        /// Reads this.Ticket with no null check. Required must already be filled, or CustomCols
        /// gets no values.
        /// </summary>
        public virtual void LoadStuff() {
            CustomCols = this.Ticket.CustomColumns();
            CustomCols.Values = GetRequiredCustomValues(this.Ticket.CustomColumns());
            LoadCommonPart();
        }

        /// <summary>
        /// Fills Required itself with the editable-ticket columns of the given section, then loads
        /// custom columns for that section. With no ticket (for example a ticket not yet created)
        /// it loads the section's columns without a ticket id.
        /// </summary>
        internal void LoadStuff(int sectionId) {
            RequiredColumns(TicketStateBehavior.BehaviorId.EditableTicket, sectionId);
            if (this.Ticket != null) {
                CustomCols = new CustomColumns(true, this.Ticket.iHdTicketId, sectionId);
                CustomCols.Values = GetRequiredCustomValues(new CustomColumns(true, this.Ticket.iHdTicketId, sectionId));
            } else {
                CustomCols = new CustomColumns(true, sectionId);
                CustomCols.Values = GetRequiredCustomValues(new CustomColumns(true, sectionId));
            }
            LoadCommonPart();
        }

        private void LoadCommonPart() {
            // With no ticket, 0 is passed as the current value for each list.
            ImpactList = tHdTicket.GetImpactList(this.Ticket?.Impact ?? 0);
            UrgencyList = tHdTicket.GetUrgencyList(this.Ticket?.Urgency ?? 0);
            PriorityList = tHdTicket.GetPriorityList(this.Ticket?.Priority ?? 0);
        }

        /// <summary>
        /// Each error key is the prefix joined directly to the property name, so a nested form
        /// passes the prefix with its trailing separator: "Req." gives "Req.sImpact".
        /// </summary>
        public void CheckRequiredColumns(ModelStateDictionary ModelState, string prefix = null) {
            if (Required.Any(i => string.Equals(i.sColumn, nameof(tHdTicket.dHdTicketDeadline)))) {
                if (this.Deadline.Date == null || this.Deadline.Time == null) {
                    ModelState.AddModelError(prefix + nameof(Deadline), Resources.Localization.FillInThisField);
                }
            }
            if (Required.Any(i => string.Equals(i.sColumn, nameof(InternalTarget)))) {
                // Date and time are checked one by one under the same key, so a deadline with
                // neither part gives two errors on that key.
                if (this.InternalTarget.Deadline.Date == null) {
                    ModelState.AddModelError(prefix + nameof(InternalTarget) + "." + nameof(InternalTarget.Deadline), Resources.Localization.FillInThisField);
                }
                if (this.InternalTarget.Deadline.Time == null) {
                    ModelState.AddModelError(prefix + nameof(InternalTarget) + "." + nameof(InternalTarget.Deadline), Resources.Localization.FillInThisField);
                }
                if (string.IsNullOrEmpty(this.InternalTarget.Name)) {
                    ModelState.AddModelError(prefix + nameof(InternalTarget) + "." + nameof(InternalTarget.Name), Resources.Localization.FillInThisField);
                }
            }
            if (Required.Any(i => string.Equals(i.sColumn, nameof(tHdTicket.RelatedAccountId)))) {
                if (RelatedAccountId == null) {
                    ModelState.AddModelError(prefix + nameof(RelatedAccountId), Resources.Localization.FillInThisField);
                }
            }
            if (Required.Any(i => string.Equals(i.sColumn, nameof(tHdTicket.sHdTicketDeviceCode)))) {
                if (string.IsNullOrEmpty(this.sHdTicketDeviceCode)) {
                    ModelState.AddModelError(prefix + nameof(sHdTicketDeviceCode), Resources.Localization.FillInThisField);
                }
            }
            if (Required.Any(i => string.Equals(i.sColumn, nameof(tHdTicket.Impact)))) {
                if (string.IsNullOrEmpty(this.sImpact)) {
                    ModelState.AddModelError(prefix + nameof(sImpact), Resources.Localization.FillInThisField);
                }
            }
            if (Required.Any(i => string.Equals(i.sColumn, nameof(tHdTicket.Urgency)))) {
                if (string.IsNullOrEmpty(this.sUrgency)) {
                    ModelState.AddModelError(prefix + nameof(sUrgency), Resources.Localization.FillInThisField);
                }
            }
            if (Required.Any(i => string.Equals(i.sColumn, nameof(tHdTicket.Priority)))) {
                if (string.IsNullOrEmpty(this.sPriority)) {
                    ModelState.AddModelError(prefix + nameof(sPriority), Resources.Localization.FillInThisField);
                }
            }
            if (Required.Any(i => string.Equals(i.sColumn, nameof(tHdTicket.iHdTicketSolverOrder)))) {
                if (this.iHdTicketSolverOrder == null) {
                    ModelState.AddModelError(prefix + nameof(iHdTicketSolverOrder), Resources.Localization.FillInThisField);
                }
            }
            if (Required.Any(i => string.Equals(i.sColumn, nameof(tHdTicket.sHdTicketGroup)))) {
                if (string.IsNullOrEmpty(this.sHdTicketGroup)) {
                    ModelState.AddModelError(prefix + nameof(sHdTicketGroup), Resources.Localization.FillInThisField);
                }
            }
            if (Required.Any(i => string.Equals(i.sColumn, nameof(Objects)))) {
                if (string.IsNullOrEmpty(this.Objects)) {
                    // The key points to the ObjectId input inside Objects, where the validation
                    // message is shown.
                    ModelState.AddModelError(prefix + nameof(Objects) + "." + "ObjectId", Resources.Localization.FillInThisField);
                }
            }

        }

    }
}

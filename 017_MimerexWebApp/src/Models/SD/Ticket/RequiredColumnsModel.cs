/*
 * Holds and applies the ticket fields that a section marks as required for a ticket action. The
 * ticketId constructor copies the ticket's current values into bindable properties.
 * RequiredColumns or LoadStuff(sectionId) fills Required, and LoadStuff loads custom column values
 * limited to those columns plus the impact, urgency and priority lists. CheckRequiredColumns
 * reports empty required fields to ModelState, and Execute or ApplySystemFields copies posted
 * values onto Ticket. UpdateTicketMoveRequest writes the ticket and its custom columns, then runs
 * the internal-target and deadline follow-ups that ApplySystemFields only flagged. Every step
 * reads Required, so it must be filled first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using static Mimerex.API.Common.Model.Database.TicketStateBehavior;
using Mimerex.API.SD;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Exceptions;
using Mimerex.WebApp.Models.Metadata;
using Dapper.Contrib.Extensions;

namespace Mimerex.WebApp.Models.SD.Ticket
{
    public class RequiredColumnsModel : TicketActionModel
    {
        [Display(Name = nameof(Resources.Localization.InternalTarget), ResourceType = typeof(Resources.Localization))]
        [DisplayConditionAs(nameof(Resources.Localization.InternalTarget))]
        public InternalTarget InternalTarget { get; set; }

        [Display(Name = nameof(Resources.Localization.DeviceCode), ResourceType = typeof(Resources.Localization))]
        public string sHdTicketDeviceCode { get; set; }
        /// <summary>
        /// Ticket objects as one comma-separated string, as produced by
        /// TicketNode.GetNodesInCommaString.
        /// </summary>
        public string Objects { get; set; }

        [Display(Name = nameof(Resources.Localization.RelatedAccount), ResourceType = typeof(Resources.Localization))]
        [DisplayConditionAs(nameof(Resources.Localization.RelatedAccount))]
        public int? RelatedAccountId { get; set; }

        [DisplayConditionAs(nameof(Resources.Localization.Impact))]
        [Display(Name = nameof(Resources.Localization.Impact), ResourceType = typeof(Resources.Localization))]
        public string sImpact { get; set; }

        [DisplayConditionAs(nameof(Resources.Localization.Urgency))]
        [Display(Name = nameof(Resources.Localization.Urgency), ResourceType = typeof(Resources.Localization))]
        public string sUrgency { get; set; }

        [DisplayConditionAs(nameof(Resources.Localization.Priority))]
        [Display(Name = nameof(Resources.Localization.Priority), ResourceType = typeof(Resources.Localization))]
        public string sPriority { get; set; }
        public bool DontNotifyUser { get; set; }
        public int? iHdTicketSolverOrder { get; set; }
        public string sHdTicketGroup { get; set; }

        /// <summary>
        /// Set by ApplySystemFields when the posted internal target deadline differs from the
        /// ticket's; read by UpdateTicketMoveRequest.
        /// </summary>
        internal bool RecalcNextTarget { get; set; }
        /// <summary>
        /// Set when the deadline column is required; the deadline itself is written only in
        /// UpdateTicketMoveRequest.
        /// </summary>
        public bool ChangeDeadline { get; set; }
        public CustomDateTimeModel Deadline { get; set; }

        public IEnumerable<Microsoft.AspNetCore.Mvc.Rendering.SelectListItem> ImpactList { get; set; }
        public IEnumerable<Microsoft.AspNetCore.Mvc.Rendering.SelectListItem> UrgencyList { get; set; }
        public IEnumerable<Microsoft.AspNetCore.Mvc.Rendering.SelectListItem> PriorityList { get; set; }

        /// <summary>
        /// Starts empty and only grows; RequiredColumns appends without clearing, so calling it
        /// twice adds duplicate columns.
        /// </summary>
        public List<tColumn> Required { get; set; } = new List<tColumn>();
        public CustomColumns CustomCols { get; set; }
        public CustomColumns OldCustomCols { get; set; }

        public RequiredColumnsModel()
        {
        }

        /// <summary>
        /// The body dereferences Ticket directly, so a ticket must be available once the base
        /// constructor has run.
        /// </summary>
        public RequiredColumnsModel(int ticketId) : base(ticketId)
        {
            // Without an internal target deadline the model gets an empty InternalTarget, and the
            // stored name is not copied.
            if (Ticket.InternalTargetDeadline != null)
            {
                InternalTarget = new InternalTarget(Ticket.InternalTarget, Ticket.InternalTargetDeadline);
            }
            else
            {
                InternalTarget = new InternalTarget();
            }
            RelatedAccountId = Ticket.RelatedAccountId;
            sHdTicketDeviceCode = Ticket.sHdTicketDeviceCode;
            sImpact = Ticket.Impact.ToString();
            sUrgency = Ticket.Urgency.ToString();
            sPriority = Ticket.Priority.ToString();
            iHdTicketSolverOrder = Ticket.iHdTicketSolverOrder;
            sHdTicketGroup = Ticket.sHdTicketGroup;

            // Uses the stored deadline, or the SLA-derived one when none is stored.
            var deadline = Ticket.dHdTicketDeadline ?? Ticket.GetDeadlineAcordingSLA();
            Deadline = new CustomDateTimeModel(deadline, true);

            Objects = TicketNode.GetNodesInCommaString(ticketId);
        }

        /// <summary>
        /// Appends the columns that the section type requires for the given behavior. The section
        /// defaults to the ticket's own section, which needs Ticket; passing sectionId avoids
        /// touching Ticket.
        /// </summary>
        public void RequiredColumns(BehaviorId id, int? sectionId = null) 
        {
            var sHdSectionId = sectionId ?? Ticket.liHdTicketHdSectionId;

            var type = tHdSection.GetType(sHdSectionId);
            var required = type.RequiredColumns(id);
            foreach (var item in required)
            {
                Required.Add(item);
            }
        }

        /// <summary>
        /// Throws TicketNotFoundException when there is no ticket, then applies every required
        /// column by its sColumn name.
        /// </summary>
        public override void Execute()
        {
            if (Ticket == null)
            {
                throw new TicketNotFoundException(TicketId);
            }

            ApplySystemFields(Required.Select(c => c.sColumn));
        }

        /// <summary>
        /// Copies each bound value whose column name is in columnNames onto Ticket; names not
        /// listed are left unchanged. Does nothing when there is no ticket.
        /// </summary>
        public void ApplySystemFields(IEnumerable<string> columnNames)
        {
            if (Ticket == null)
            {
                return;
            }

            // Column names match case-insensitively, so "impact" and "Impact" select the same
            // field.
            var columnSet = columnNames.ToHashSet(StringComparer.OrdinalIgnoreCase);

            // The deadline is only flagged here; UpdateTicketMoveRequest applies it.
            if (columnSet.Contains(nameof(API.Common.Model.Database.tHdTicket.dHdTicketDeadline)))
            {
                this.ChangeDeadline = true;
            }

            if (columnSet.Contains("InternalTarget"))
            {
                Ticket.InternalTarget = InternalTarget.Name;
                // The comparison runs before the assignment below; swapping the two would never
                // flag a recalculation.
                if (InternalTarget.Deadline.Value != Ticket.InternalTargetDeadline)
                {
                    RecalcNextTarget = true;
                }
                Ticket.InternalTargetDeadline = InternalTarget.Deadline.Value;                
            }

            if (columnSet.Contains(nameof(API.Common.Model.Database.tHdTicket.RelatedAccountId)))
            {
                Ticket.RelatedAccountId = RelatedAccountId;
            }

            if (columnSet.Contains("sHdTicketDeviceCode"))
            {
                Ticket.sHdTicketDeviceCode = sHdTicketDeviceCode;
            }

            // Empty impact, urgency and priority values are skipped. A non-numeric value makes
            // Int32.Parse throw a FormatException.
            if (columnSet.Contains(nameof(Resources.Localization.Impact)) && !String.IsNullOrEmpty(sImpact))
            {
                Ticket.Impact = Int32.Parse(sImpact);
            }

            if (columnSet.Contains(nameof(Resources.Localization.Urgency)) && !String.IsNullOrEmpty(sUrgency))
            {
                Ticket.Urgency = Int32.Parse(sUrgency);
            }

            if (columnSet.Contains(nameof(Resources.Localization.Priority)) && !String.IsNullOrEmpty(sPriority))
            {
                Ticket.Priority = Int32.Parse(sPriority);
            }

            if (columnSet.Contains("iHdTicketSolverOrder"))
            {
                Ticket.iHdTicketSolverOrder = iHdTicketSolverOrder;
            }

            if (columnSet.Contains("sHdTicketGroup"))
            {
                Ticket.sHdTicketGroup = sHdTicketGroup;
            }

            // Objects are synced only when non-empty, so an empty value never clears existing
            // nodes.
            if (columnSet.Contains(nameof(Resources.Localization.Objects)) && !String.IsNullOrEmpty(Objects))
            {
                TicketNode.CreateAndRemoveNonExistingNodes(Ticket.iHdTicketId, Objects);
            }
        }

        /// <summary>
        /// Within one connection scope: collects ticket changes, updates the ticket row, saves the
        /// custom column changes, then runs the flagged follow-ups. CustomCols must already be
        /// loaded or this fails. Returns the ticket changes only.
        /// </summary>
        public IEnumerable<string> UpdateTicketMoveRequest(int sectionId)
        {
            using (var cs = Infrastructure.Data.ConnectionScope.Get())
            {
                // Changes are collected before the row is written.
                var changes = Ticket.SaveTicketChanges();
                cs.Connection.Update(Ticket, cs.Transaction);

                // The old values are rebuilt from the given section and limited to required
                // columns, so that they match the set that CustomCols holds.
                OldCustomCols = new CustomColumns(true, Ticket.iHdTicketId, sectionId);
                OldCustomCols.Values = GetRequiredCustomValues(new CustomColumns(true, Ticket.iHdTicketId, sectionId));
                // The id is set from Ticket because CustomCols may have been loaded without a
                // ticket.
                CustomCols.Id = Ticket.iHdTicketId;
                CustomCols.UpdateValues(CustomCols.SaveTicketChanges(OldCustomCols));

                if (RecalcNextTarget)
                {
                    Ticket.RecalcInternalTargetTicketAlert(Ticket.iHdTicketId, true);
                }

                if (ChangeDeadline)
                {
                    API.SD.Ticket.ChangeDeadline(this.TicketId, Deadline.Value);
                }

                return changes;
            }
        }

        /// <summary>
        /// Keeps the values whose column title equals the title of some Required column, and marks
        /// each one Required. For example, with Required titles {"Location"} and values "Location"
        /// and "Cost", only "Location" is returned. An empty Required list returns an empty list.
        /// </summary>
        public IEnumerable<ColumnValue> GetRequiredCustomValues(CustomColumns columns)
        {
            var values = new List<ColumnValue>();
            foreach (var value in columns.GetValues())
            {
                foreach (var column  in Required)
                {
                    // String.Compare is case-sensitive and culture-sensitive; the break stops
                    // duplicate Required entries from adding a value twice.
                    if (String.Compare(value.Column.sTitle, column.sTitle) == 0)
                    {
                        values.Add(value);
                        break;
                    }
                }
            }

            // Sets the flag on the returned value objects themselves.
            values.ForEach(x => x.Required = true);

            return values;
        }

        /// <summary>
        /// Loads the ticket's custom columns limited to required ones; Required must already be
        /// filled, or no values remain. Needs a non-null Ticket.
        /// </summary>
        public virtual void LoadStuff()
        {
            CustomCols = Ticket.CustomColumns();
            CustomCols.Values = GetRequiredCustomValues(Ticket.CustomColumns());
            LoadCommonPart();
        }

        /// <summary>
        /// Fills Required for the AssignTicket behavior in the target section before filtering,
        /// because GetRequiredCustomValues depends on it.
        /// </summary>
        internal void LoadStuff(int sectionId)
        {
            RequiredColumns(BehaviorId.AssignTicket, sectionId);
            // Without a ticket, the custom columns come from the section alone.
            if (Ticket != null)
            {
                CustomCols = new CustomColumns(true, Ticket.iHdTicketId, sectionId);
                CustomCols.Values = GetRequiredCustomValues(new CustomColumns(true, Ticket.iHdTicketId, sectionId));
            }
            else
            {
                CustomCols = new CustomColumns(true, sectionId);
                CustomCols.Values = GetRequiredCustomValues(new CustomColumns(true, sectionId));
            }
            LoadCommonPart();
        }

        private void LoadCommonPart()
        {
            // Without a ticket, each list is built with 0 as its current value.
            ImpactList = tHdTicket.GetImpactList(Ticket?.Impact ?? 0);
            UrgencyList = tHdTicket.GetUrgencyList(Ticket?.Urgency ?? 0);
            PriorityList = tHdTicket.GetPriorityList(Ticket?.Priority ?? 0);
        }

        /// <summary>
        /// Adds a FillInThisField error for each required field left empty. The key is prefix plus
        /// the property path, e.g. prefix "M." gives "M.sImpact". It never throws and never changes
        /// the ticket.
        /// </summary>
        public void CheckRequiredColumns(Microsoft.AspNetCore.Mvc.ModelBinding.ModelStateDictionary ModelState, string prefix = null)
        {
            // Deadline and InternalTarget are dereferenced when required, so they must be set, as
            // the ticketId constructor does.
            if (Required.Where(i => String.Equals(i.sColumn, nameof(API.Common.Model.Database.tHdTicket.dHdTicketDeadline))).Any())
            {
                if (Deadline.Date == null || Deadline.Time == null)
                {
                    ModelState.AddModelError($"{prefix}Deadline", Resources.Localization.FillInThisField);
                }
            }

            if (Required.Where(i => String.Equals(i.sColumn, "InternalTarget")).Any())
            {
                // A missing date and a missing time each add an error under the same
                // InternalTarget.Deadline key.
                if (InternalTarget.Deadline.Date == null)
                {
                    ModelState.AddModelError($"{prefix}InternalTarget.Deadline", Resources.Localization.FillInThisField);
                }
                if (InternalTarget.Deadline.Time == null)
                {
                    ModelState.AddModelError($"{prefix}InternalTarget.Deadline", Resources.Localization.FillInThisField);
                }
                if (String.IsNullOrEmpty(InternalTarget.Name))
                {
                    ModelState.AddModelError($"{prefix}InternalTarget.Name", Resources.Localization.FillInThisField);
                }
            }

            if (Required.Where(i => String.Equals(i.sColumn, nameof(API.Common.Model.Database.tHdTicket.RelatedAccountId))).Any())
            {
                if (!RelatedAccountId.HasValue)
                {
                    ModelState.AddModelError($"{prefix}RelatedAccountId", Resources.Localization.FillInThisField);
                }
            }

            if (Required.Where(i => String.Equals(i.sColumn, "sHdTicketDeviceCode")).Any())
            {
                if (String.IsNullOrEmpty(sHdTicketDeviceCode))
                {
                    ModelState.AddModelError($"{prefix}sHdTicketDeviceCode", Resources.Localization.FillInThisField);
                }
            }

            if (Required.Where(i => String.Equals(i.sColumn, nameof(Resources.Localization.Impact))).Any())
            {
                if (String.IsNullOrEmpty(sImpact))
                {
                    ModelState.AddModelError($"{prefix}sImpact", Resources.Localization.FillInThisField);
                }
            }

            if (Required.Where(i => String.Equals(i.sColumn, nameof(Resources.Localization.Urgency))).Any())
            {
                if (String.IsNullOrEmpty(sUrgency))
                {
                    ModelState.AddModelError($"{prefix}sUrgency", Resources.Localization.FillInThisField);
                }
            }

            if (Required.Where(i => String.Equals(i.sColumn, nameof(Resources.Localization.Priority))).Any())
            {
                if (String.IsNullOrEmpty(sPriority))
                {
                    ModelState.AddModelError($"{prefix}sPriority", Resources.Localization.FillInThisField);
                }
            }

            if (Required.Where(i => String.Equals(i.sColumn, "iHdTicketSolverOrder")).Any())
            {
                if (!iHdTicketSolverOrder.HasValue)
                {
                    ModelState.AddModelError($"{prefix}iHdTicketSolverOrder", Resources.Localization.FillInThisField);
                }
            }

            if (Required.Where(i => String.Equals(i.sColumn, "sHdTicketGroup")).Any())
            {
                if (String.IsNullOrEmpty(sHdTicketGroup))
                {
                    ModelState.AddModelError($"{prefix}sHdTicketGroup", Resources.Localization.FillInThisField);
                }
            }

            // The error is keyed to Objects.ObjectId, not Objects.
            if (Required.Where(i => String.Equals(i.sColumn, nameof(Resources.Localization.Objects))).Any())
            {
                if (String.IsNullOrEmpty(Objects))
                {
                    ModelState.AddModelError($"{prefix}Objects.ObjectId", Resources.Localization.FillInThisField);
                }
            }
        }
    }
}

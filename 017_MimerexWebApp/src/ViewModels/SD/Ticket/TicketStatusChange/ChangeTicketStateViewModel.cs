/*
 * Adapts a ticket state-change model to the shared ticket form interface. Explicit interface
 * members take the columns, sections and objects field name from the optional FormDefinition and
 * the section id from the ticket. Impact, Priority and Urgency expose the base class's string
 * fields as nullable integers.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using System.Collections.Generic;
using Mimerex.WebApp.Models.Admin.FormEditor;
using Mimerex.WebApp.Models.SD.Ticket;

namespace Mimerex.WebApp.ViewModels.SD.Ticket.TicketStatusChange
{
    public class ChangeTicketStateViewModel : ChangeTicketStateModel, ITicketStateCommentsViewModel, INewTicketFormViewModel
    {
        public TicketStateFormData? FormDefinition { get; set; }
        public string? CustomJavascript { get; set; }

        /// <summary>
        /// Falls back to an empty array when there is no definition, so callers can loop over it
        /// without a null check.
        /// </summary>
        IEnumerable<NewTicketFormColumnExtended> INewTicketFormViewModel.Columns =>
            this.FormDefinition?.Columns ?? Array.Empty<NewTicketFormColumnExtended>();

        /// <summary>
        /// A new empty list is created on each read when FormDefinition is null.
        /// </summary>
        List<NewTicketFormSectionModel> INewTicketFormViewModel.Sections =>
            this.FormDefinition?.Sections ?? new List<NewTicketFormSectionModel>();

        /// <summary>
        /// Gives 0 when Ticket is null.
        /// </summary>
        int INewTicketFormViewModel.liHdTicketHdSectionId => this.Ticket?.liHdTicketHdSectionId ?? 0;

        public int? Impact
        {
            // Any text that does not parse as an integer, including null or empty, reads as null:
            // "3" gives 3 and "high" gives null.
            get => int.TryParse(this.sImpact, out var impact) ? impact : null;
            // Setting null stores null and setting 2 stores "2", so an integer round-trips.
            set => this.sImpact = value.HasValue ? value.Value.ToString() : null;
        }

        public int? Priority
        {
            get => int.TryParse(this.sPriority, out var priority) ? priority : null;
            set => this.sPriority = value.HasValue ? value.Value.ToString() : null;
        }

        public int? Urgency
        {
            get => int.TryParse(this.sUrgency, out var urgency) ? urgency : null;
            set => this.sUrgency = value.HasValue ? value.Value.ToString() : null;
        }

        /// <summary>
        /// Can be null when FormDefinition is null, unlike the collection members, which fall back
        /// to empty.
        /// </summary>
        string INewTicketFormViewModel.ObjectsFieldName => FormDefinition?.ObjectsFieldName;
        IEnumerable<SelectListItem> INewTicketFormViewModel.PriorityList => PriorityList;
        IEnumerable<SelectListItem> INewTicketFormViewModel.ImpactList => ImpactList;
        IEnumerable<SelectListItem> INewTicketFormViewModel.UrgencyList => UrgencyList;
    }
}

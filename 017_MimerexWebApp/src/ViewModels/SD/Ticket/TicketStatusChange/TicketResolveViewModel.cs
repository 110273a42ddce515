/*
 * Adapts the ticket resolve model to the shared ticket form interface, in the same way as the
 * state-change view model. The form columns, sections and objects field name come from the
 * optional FormDefinition, and the section id comes from the ticket. Priority, Impact and Urgency
 * convert the base class's string fields to and from nullable integers.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using System.Collections.Generic;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Admin.FormEditor;
using Mimerex.WebApp.Models.SD.Ticket;

namespace Mimerex.WebApp.ViewModels.SD.Ticket.TicketStatusChange
{
    public class TicketResolveViewModel : TicketResolveModel, ITicketStateCommentsViewModel, INewTicketFormViewModel
    {
        public TicketStateFormData? FormDefinition { get; set; }
        public string? CustomJavascript { get; set; }

        /// <summary>
        /// An empty array stands in when there is no form definition.
        /// </summary>
        IEnumerable<NewTicketFormColumnExtended> INewTicketFormViewModel.Columns =>
            this.FormDefinition?.Columns ?? Array.Empty<NewTicketFormColumnExtended>();

        List<NewTicketFormSectionModel> INewTicketFormViewModel.Sections =>
            this.FormDefinition?.Sections ?? new List<NewTicketFormSectionModel>();

        /// <summary>
        /// Gives 0 when Ticket is null.
        /// </summary>
        int INewTicketFormViewModel.liHdTicketHdSectionId => this.Ticket?.liHdTicketHdSectionId ?? 0;

        public int? Priority
        {
            // Returns null for null, empty or non-numeric text: "2" gives 2 and "n/a" gives null.
            get => int.TryParse(this.sPriority, out var priority) ? priority : null;
            // Stores the integer as text, or null when no value is given.
            set => this.sPriority = value.HasValue ? value.Value.ToString() : null;
        }

        public int? Impact
        {
            get => int.TryParse(this.sImpact, out var impact) ? impact : null;
            set => this.sImpact = value.HasValue ? value.Value.ToString() : null;
        }

        public int? Urgency
        {
            get => int.TryParse(this.sUrgency, out var urgency) ? urgency : null;
            set => this.sUrgency = value.HasValue ? value.Value.ToString() : null;
        }

        /// <summary>
        /// Stays null when FormDefinition is null.
        /// </summary>
        string INewTicketFormViewModel.ObjectsFieldName => FormDefinition?.ObjectsFieldName;
        IEnumerable<SelectListItem> INewTicketFormViewModel.PriorityList => PriorityList;
        IEnumerable<SelectListItem> INewTicketFormViewModel.ImpactList => ImpactList;
        IEnumerable<SelectListItem> INewTicketFormViewModel.UrgencyList => UrgencyList;
    }
}

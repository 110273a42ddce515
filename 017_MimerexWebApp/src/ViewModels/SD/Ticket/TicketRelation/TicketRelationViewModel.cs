/*
 * Holds the state of a form that relates two tickets: the relation types on offer, the chosen
 * type, the ids of the begin and end tickets, and the texts shown for invalid input.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.ViewModels.SD.Ticket.TicketRelation
{
    public class TicketRelationViewModel
    {
        public IEnumerable<TicketRelationTypeItemViewModel>? RelationTypeItems { get; set; }

        /// <summary>
        /// The display name here is a string literal rather than nameof, so the compiler does not
        /// tie it to a resource key.
        /// </summary>
        [Display(ResourceType = typeof (Mimerex.WebApp.Resources.Localization), Name = "RelationType")]
        public string? RelationBeginName { get; set; }

        public int RelationTypeId { get; set; }
        public int? RelationId { get; set; }

        public string? InvalidInputTextTicketBegin { get; set; }

        public string? InvalidInputTextTicketEnd { get; set; }

        /// <summary>
        /// The begin and end ticket ids use the same Request display label.
        /// </summary>
        [Display(ResourceType = typeof(Mimerex.WebApp.Resources.Localization), Name = "Request")]
        public int? BeginTicketId { get; set; }

        [Display(ResourceType = typeof(Mimerex.WebApp.Resources.Localization), Name = "Request")]
        public int? EndTicketId { get; set; }

        public string? EndTicketName { get; set; }
    }
}

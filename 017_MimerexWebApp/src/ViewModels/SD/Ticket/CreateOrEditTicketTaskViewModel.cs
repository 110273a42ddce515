/*
 * Holds the input for one ticket task: an optional Id, the owning ticket, a title that starts
 * empty, and an optional due date.
 */
using System;

namespace Mimerex.WebApp.ViewModels.SD.Ticket
{
    public class CreateOrEditTicketTaskViewModel
    {
        public int? Id { get; set; }
        public int TicketId { get; set; }
        public string Title { get; set; } = string.Empty;
        public DateTime? DueDate { get; set; }
    }
}

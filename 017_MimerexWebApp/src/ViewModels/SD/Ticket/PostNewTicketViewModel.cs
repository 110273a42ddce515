/*
 * Carries optional inputs for starting a new ticket: linked ticket, template, person, section,
 * SLA, objects and phone number. Null means the value was not supplied.
 */
namespace Mimerex.WebApp.ViewModels.SD.Ticket;

public class PostNewTicketViewModel
{
    public int? LinkedTicketId { get; set; }

    public int? RelCompositeId { get; set; }

    public bool? CopyValues { get; set; }

    public int? PersonId { get; set; }

    public int? TicketTemplateId { get; set; }

    public string Objects { get; set; }

    public int? SectionId { get; set; }

    public int? SlaId { get; set; }

    public string PhoneNumber { get; set; }

    public bool DefaultTemplate { get; set; }
}

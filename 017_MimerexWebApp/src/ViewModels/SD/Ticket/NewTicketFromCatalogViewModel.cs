/*
 * Extends the new-ticket form model with a shared person and an ObjectRestrictedClassIds string,
 * inheriting all its form data and section preparation.
 */
using Mimerex.WebApp.Models;

namespace Mimerex.WebApp.ViewModels.SD.Ticket;

public class NewTicketFromCatalogViewModel : NewTicketViewModel
{
    public SharedPersonModel SharedPerson { get; set; }

    public string ObjectRestrictedClassIds { get; set; }
}

/*
 * Plain data holder for four pairs of nullable custom subject and text strings, one pair per
 * ticket event named in the property (created, deadline changed, resolved, solver open), with no
 * logic of its own.
 */
namespace Mimerex.WebApp.Models
{
    public class SectionNotificationModel
    {
        public string? NotifyUserOnHdTicketCreatedCustomSubject { get; set; }
        public string? NotifyUserOnHdTicketCreatedCustomText { get; set; }

        public string? NotifyUserOnHdTicketDeadlineChangedCustomSubject { get; set; }
        public string? NotifyUserOnHdTicketDeadlineChangedCustomText { get; set; }

        public string? NotifyUserOnHdTicketResolvedCustomSubject { get; set; }
        public string? NotifyUserOnHdTicketResolvedCustomText { get; set; }

        public string? NotifyUserOnHdTicketSolverOpenCustomSubject { get; set; }
        public string? NotifyUserOnHdTicketSolverOpenCustomText { get; set; }
    }
}

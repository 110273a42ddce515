/*
 * Ticket-specific detail tab model with no members of its own.
 */
using Mimerex.WebApp.Models.Detail;

namespace Mimerex.WebApp.Models.SD.Ticket.Detail
{
    public class TicketDetailBaseTabModel : DetailBaseTabDetailModel
    {
    }
}

/*
 * Passes the current person id, a guest person id and a linked ticket id to a selector view.
 */
using Mimerex.WebApp.ViewModels.Admin;

namespace Mimerex.WebApp.ViewModels.SD.Ticket
{
    public class SectionAndUserSelectorViewModel
    {
        public int CurrenPersonId { get; set; }
        public int GuestPersonId { get; set; }
        public int LinkedTicketId { get; set; }
    }
}

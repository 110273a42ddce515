/*
 * Plain ticket id and name pair, settable directly or through the constructor.
 */
namespace Mimerex.API.SD.Model
{
    public class BasicTicketInfo
    {
        public int TicketId { get; set; }

        public string TicketName { get; set; }

        public BasicTicketInfo() {}

        /// <summary>
        /// The name comes first here, the reverse of the property order.
        /// </summary>
        public BasicTicketInfo(string ticketName, int ticketId)
        {
            TicketId = ticketId;
            TicketName = ticketName;
        }
    }
}

namespace Mimerex.RestApi.Models
{
    /// <summary>
    /// Base ticket data for Outlook add-in
    /// </summary>
    public class TicketBaseData
    {
        /// <summary>
        /// Null when either the ticket name or the message tag is null.
        /// </summary>
        public string TicketName { get; set; }
        public int TicketSectionIconId { get; set; }
        public int TicketSectionTileColor { get; set; }
        public int TicketUserId { get; set; }
        public int TicketSectionId { get; set; }
    }
}

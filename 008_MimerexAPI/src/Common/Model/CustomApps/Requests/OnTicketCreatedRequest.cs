namespace Mimerex.API.Common.Model.CustomApps.Requests
{
    /// <summary>
    /// Request to invoke service.
    /// </summary>
    public class OnTicketCreatedRequest : BaseRequest
    {
        /// <summary>
        /// ID of ticket.
        /// </summary>
        public int TicketId { get; set; }
        /// <summary>
        /// ID of person.
        /// </summary>
        public int PersonId { get; set; }
    }
}

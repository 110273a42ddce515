namespace Mimerex.API.Common.Model.CustomApps.Requests
{
    /// <summary>
    /// Request to invoke service.
    /// </summary>
    public class OnRejectedRequest : BaseRequest
    {
        /// <summary>
        /// ID of ticket.
        /// </summary>
        public int TicketId { get; set; }
        /// <summary>
        /// ID of approval item.
        /// </summary>
        public int ApprovalItemId { get; set; }
    }
}

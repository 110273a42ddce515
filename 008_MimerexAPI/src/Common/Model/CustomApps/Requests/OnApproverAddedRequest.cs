namespace Mimerex.API.Common.Model.CustomApps.Requests
{
    /// <summary>
    /// Request to invoke service.
    /// </summary>
    public class OnApproverAddedRequest : BaseRequest
    {
        /// <summary>
        /// ID of ticket.
        /// </summary>
        public int TicketId { get; set; }
        /// <summary>
        /// ID of approval items.
        /// </summary>
        public int[] ApprovalItemIds { get; set; }
    }
}

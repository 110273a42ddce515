namespace Mimerex.API.Common.Model.CustomApps.Requests
{
    /// <summary>
    /// Request to invoke service.
    /// </summary>
    public class OnTicketChangedRequest : BaseRequest
    {
        /// <summary>
        /// ID of ticket.
        /// </summary>
        public int TicketId { get; set; }
        /// <summary>
        /// ID of person.
        /// </summary>
        public int PersonId { get; set; }
        /// <summary>
        /// Changed properties.
        /// </summary>
        /// <remarks>
        /// JSON values of changed ticket properties. List of types to deserialize: 
        /// integer, string, array of integers, <see cref="T:DateTime.Nullable"/>, decimal, 
        /// <see cref="T:ApplicationLibrary.MAPI.Entity.Tickets.Status?"/>, 
        /// <see cref="T:ApplicationLibrary.MAPI.Entity.Tickets.SLA?"/> and 
        /// <see cref="T:ApplicationLibrary.MAPI.Entity.Tickets.EscalationLevel?"/>.
        /// </remarks>
        public string? Properties { get; set; }
    }
}

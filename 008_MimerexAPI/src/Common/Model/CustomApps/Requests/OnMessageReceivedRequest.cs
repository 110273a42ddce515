namespace Mimerex.API.Common.Model.CustomApps.Requests
{
    /// <summary>
    /// Request to invoke service.
    /// </summary>
    public class OnMessageReceivedRequest : BaseRequest
    {
        /// <summary>
        /// ID of message.
        /// </summary>
        public int MessageId { get; set; }
        /// <summary>
        /// ID of section in which message is placed.
        /// </summary>
        /// <remarks>
        /// Can be <c>0</c> if contact is mailing list instead of person.
        /// </remarks>
        public int SectionId { get; set; }
        /// <summary>
        /// ID of ticket.
        /// </summary>
        /// <remarks>
        /// Can be <c>0</c> if the message is not part of a ticket.
        /// </remarks>
        public int TicketId { get; set; }
        /// <summary>
        /// ID of ticket from person.
        /// </summary>
        /// <remarks>
        /// Can be <c>0</c> if sender is contact (not a person).
        /// </remarks>
        public int FromPersonId { get; set; }
    }
}

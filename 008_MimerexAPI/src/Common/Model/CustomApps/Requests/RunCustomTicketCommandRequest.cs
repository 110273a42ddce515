namespace Mimerex.API.Common.Model.CustomApps.Requests
{
    /// <summary>
    /// Request to invoke service.
    /// </summary>
    public class RunCustomTicketCommandRequest : BaseRequest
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
        /// ID of custom ticket command.
        /// </summary>
        /// <remarks>
        /// This can be custom command or special general command.
        /// </remarks>
        public int CommandId { get; set; }
    }
}

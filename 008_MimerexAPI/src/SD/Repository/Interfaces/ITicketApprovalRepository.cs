using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Repository.Interfaces
{
    /// <summary>
    /// Represents repository handling database layer of <see cref="tHdTicketApproval"/> objects.
    /// </summary>
    public interface ITicketApprovalRepository
    {
        /// <summary>
        /// Removes all records for a specified ticket, where is removeAlways mark true.
        /// </summary>
        /// <param name="ticketId">Ticket id</param>
        void RemoveByTicketId(int ticketId);

        /// <summary>
        /// Saves provided ticket approval to database.
        /// </summary>
        /// <param name="ticketApproval">Ticket approval object to save</param>
        void Create(tHdTicketApproval ticketApproval);

        /// <summary>
        /// Gets ticket approval by given id.
        /// </summary>
        /// <param name="ticketApprovalId">Ticket approval id</param>
        /// <returns>Ticket approval object</returns>
        tHdTicketApproval GetById(int ticketApprovalId);

        /// <summary>
        /// Updates provided ticket approval in database.
        /// </summary>
        /// <param name="approval">Ticket approval object to update</param>
        void Update(tHdTicketApproval approval);

        /// <summary>
        /// Determines whether any of the current approvers for the ticket approval have already approved it in the previous steps.
        /// </summary>
        /// <param name="ticketId">id of the ticket</param>
        /// <param name="approvalId">id of the ticket approval</param>
        /// <returns>True if any of the current approvers for the ticket approval have already approved it in the previous steps.</returns>
        bool AnyOfCurrentApproversApprovedInPreviousSteps(int ticketId, int approvalId);
    }
}

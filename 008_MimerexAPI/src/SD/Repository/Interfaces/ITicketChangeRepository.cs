using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Repository.Interfaces
{
    /// <summary>
    /// Represents repository handling database layer of <see cref="TicketChange"/> objects.
    /// </summary>
    public interface ITicketChangeRepository
    {
        /// <summary>
        /// Updates ID of ticket in linked table with ticket change.
        /// </summary>
        /// <param name="originalTicketId">Original ticket ID</param>
        /// <param name="newTicketId">New ticket ID</param>
        void UpdateTicketId(int originalTicketId, int newTicketId);

        /// <summary>
        /// Saves provided ticket change to database.
        /// </summary>
        /// <param name="ticketChange">Ticket change object to save</param>
        void Insert(TicketChange ticketChange);
    }
}

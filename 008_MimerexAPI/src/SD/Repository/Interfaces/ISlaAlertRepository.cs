using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Repository.Interfaces
{
    /// <summary>
    /// Represents repository handling database layer for SLA alert.
    /// </summary>
    public interface ISlaAlertRepository
    {
        /// <summary>
        /// Inserts SLA alert item to database.
        /// </summary>
        /// <param name="slaAlert">SLA alert item</param>
        void Insert(tSlaAlert slaAlert);

        /// <summary>
        /// Updates TicketID field in database, from OriginalTicket to NewTicketID.
        /// </summary>
        /// <param name="originalTicketId">Original ticket ID</param>
        /// <param name="newTicketId">New ticket ID</param>
        void UpdateTicketId(int originalTicketId, int newTicketId);
    }
}

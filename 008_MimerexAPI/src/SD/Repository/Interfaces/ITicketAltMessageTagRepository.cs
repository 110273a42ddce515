using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Repository.Interfaces
{
    /// <summary>
    /// Represents repository handling database layer of <see cref="tHdTicketAltMessageTag"/> objects.
    /// </summary>
    public interface ITicketAltMessageTagRepository
    {
        /// <summary>Updates ticket id attached to it`s alt message tag in database.</summary>
        /// <param name="oldTicketId">Original ticket id</param>
        /// <param name="newTicketId">Ticket id to be applied with altmesage tag</param>
        void UpdateByTicketId(int oldTicketId, int newTicketId);

        /// <summary>Copies row from database tHdTicketAltMessageTag with provided ticket id.</summary>
        /// <param name="copyTicketId">Original ticket id</param>
        /// <param name="newTicketId">New ticket id</param>
        void CopyByTicketId(int copyTicketId, int newTicketId);

        /// <summary>Gets alt message tag by ticket id.</summary>
        /// <param name="ticketId">Ticket ID</param>
        /// <returns>Alt message tag row from database</returns>
        tHdTicketAltMessageTag GetByTicketId(int ticketId);
    }
}

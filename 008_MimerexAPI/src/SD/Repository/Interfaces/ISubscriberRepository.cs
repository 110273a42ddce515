using System.Collections.Generic;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Repository.Interfaces
{
    /// <summary>
    /// Repository interface for tHdSubscriber table.
    /// </summary>
    public interface ISubscriberRepository
    {
        /// <summary>Removes subscribers for tickets.</summary>
        /// <param name="ticketId">Ticket id</param>
        void RemoveFromTicket(int ticketId);

        /// <summary>
        /// Determines whether a specified person is subscribed for ticket.
        /// </summary>
        /// <param name="personId">Person Id</param>
        /// <param name="ticketId">Ticket Id</param>
        /// <returns>True if person is subscribed</returns>
        bool IsTicketSubscriber(int personId, int ticketId);

        /// <summary>
        /// Gets subscribed persons for knowlege base.
        /// </summary>
        /// <param name="actId">Subscription source</param>
        /// <param name="teams">Represents flag if data should be gathered from Teams repo</param>
        IEnumerable<tPerson> GetForAct(int actId, bool teams = false);

        /// <summary>
        /// Gets subscribed persons for ticket.
        /// </summary>
        /// <param name="ticketId">Ticket Id</param>
        /// <param name="teams">Represents flag if data should be gathered from Teams repo</param>
        IEnumerable<tPerson> GetForTicket(int ticketId, bool teams = false);
    }
}

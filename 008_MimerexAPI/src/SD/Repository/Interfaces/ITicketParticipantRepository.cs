using System.Collections.Generic;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;

namespace Mimerex.API.SD.Repository.Interfaces
{
    /// <summary>
    /// Represents repository handling database layer of <see cref="tHdTicketParticipant"/> objects
    /// </summary>
    public interface ITicketParticipantRepository
    {
        /// <summary>
        /// Gets list of ticket participants
        /// </summary>
        /// <param name="ticketId">ID of ticket</param>
        /// <returns>List of Participants</returns>
        IEnumerable<tPerson> Get(int ticketId);

        /// <summary>
        /// Adds list of participants
        /// </summary>
        /// <param name="idsToAdd">List of ids of new participants</param>
        void Add(IEnumerable<TicketRequestParticipant> idsToAdd);

        /// <summary>
        /// Removes list of participants
        /// </summary>
        /// <param name="ticketId">ID of ticket</param>
        /// <param name="idsToRemove">List of ids of new participants</param>
        void Remove(int ticketId, IEnumerable<int> idsToRemove);

        /// <summary>
        /// Determines whether person is participant of ticket
        /// </summary>
        /// <param name="personId">Person ID</param>
        /// <param name="ticketId">Ticket ID</param>
        /// <returns>Boolean result</returns>
        bool IsTicketParticipant(int personId, int ticketId);

        /// <summary>
        /// Determines whether person is participant manager of ticket
        /// </summary>
        /// <param name="personId">Person ID</param>
        /// <param name="ticketId">Ticket ID</param>
        /// <returns>Boolean result</returns>
        bool IsTicketParticipantManager(int personId, int ticketId);

        /// <summary>
        /// Gets list of ticket participants with SD settings
        /// </summary>
        /// <param name="ticketId">ID of ticket</param>
        /// <param name="teams">Represents flag if data should be gathered from Teams repo</param>
        /// <returns>List of Participants</returns>
        IEnumerable<PersonWithSectionSettings> GetWithSectionSettings(int ticketId, bool teams = false);

        /// <summary>
        /// Gets participants without the requester
        /// </summary>
        /// <param name="ticketId">ID of the ticket</param>
        /// <param name="teams">Represents flag if data should be gathered from Teams repo</param>
        /// <returns>Persons who are participants of the ticket</returns>
        IEnumerable<tPerson> GetExceptRequester(int ticketId, bool teams = false);
    }
}

/*
 * Reads, adds and removes a ticket's participants by person id. Get can leave out the requester
 * through ignoreRequester.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Service.Interfaces;

interface ITicketParticipantService
{
    public IEnumerable<tPerson> Get(int ticketId, bool ignoreRequester = false);
    public void Add(int ticketId, IEnumerable<int> idsToAdd);
    public void Remove(int ticketId, IEnumerable<int> idsToRemove);
}

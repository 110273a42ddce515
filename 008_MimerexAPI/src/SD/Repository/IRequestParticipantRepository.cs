/*
 * Storage contract for people attached to tickets as request participants: adding and removing
 * them, two membership checks, and three lookups by ticket.
 */
using System.Collections.Generic;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;

namespace Mimerex.API.SD.Repository
{
    internal interface IRequestParticipantRepository
    {
        void Add(IEnumerable<TicketRequestParticipant> personIds);

        void Remove(IEnumerable<int> personIds, int ticketId);

        bool IsTicketRequestParticipant(int personId, int ticketId);

        bool IsTicketRequestParticipantManager(int personId, int ticketId);

        IEnumerable<tPerson> Get(int ticketId);

        /// <summary>
        /// The teams flag selects which notification channel the returned people are filtered for.
        /// </summary>
        IEnumerable<PersonWithSectionSettings> GetWithSectionSettings(int ticketId, bool teams = false);

        IEnumerable<tPerson> GetExceptRequester(int ticketId, bool teams = false);
    }
}

/*
 * Declares merge-time relation checks and cleanup between tickets. The bool check takes several
 * source ids at once, while both removals work on one source and destination pair.
 */
using System.Collections.Generic;

namespace Mimerex.API.SD.Repository.Interfaces
{
    public interface ITicketsMergeRepository
    {
        bool IsThereCyclicRelationBetweenTickets(IEnumerable<int> ticketsIds, int destinationTicketId);
        void RemoveDuplicityRelationBeforeMergingTickets(int sourceTicketId, int destinationTicketId);
        void RemoveRelationBeforeMergingTickets(int sourceTicketId, int destinationTicketId);
    }
}

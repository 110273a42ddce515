/*
 * Declares merging several source tickets into one destination, returning an int, with a separate
 * check for cyclic relations among the same ids.
 */
using System.Collections.Generic;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;

namespace Mimerex.API.SD.Service.Interfaces
{
    internal interface IMergeTicketsService
    {
        bool CheckCyclicRelationsBeforeMergingTicket(IEnumerable<int> ticketsIds, int destinationTicketId);
        int Merge(IEnumerable<int> sourceTicketsIds, int destinationTicketId, bool removeRelations);
    }
}

using System.Collections.Generic;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.SD;

/// <summary>
/// Static entry points for operations on several tickets at once. Each call resolves
/// IMergeTicketsService through ActionInvoker and returns its result.
/// </summary>
public static class Tickets
{
    /// <summary>
    /// Whether merging the tickets into the destination would leave their relations cyclic.
    /// </summary>
    public static bool CheckCyclicRelationsBeforeMergingTicket(IEnumerable<int> ticketsIds, int destinationTicketId)
    {
        return ActionInvoker<IMergeTicketsService>.InvokeAction(service => service.CheckCyclicRelationsBeforeMergingTicket(ticketsIds, destinationTicketId));
    }

    public static int Merge(IEnumerable<int> sourceTicketsIds, int destinationTicketId, bool removeRelations)
    {
        return ActionInvoker<IMergeTicketsService>.InvokeAction(service => service.Merge(sourceTicketsIds, destinationTicketId, removeRelations));
    }
}

using System.Collections.Generic;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.SD;

/// <summary>
/// Static entry points for the people taking part in a ticket. Each call resolves
/// ITicketParticipantService through ActionInvoker and returns its result.
/// </summary>
public static class TicketParticipant
{
    /// <summary>
    /// ignoreRequester leaves the requester out of the list.
    /// </summary>
    public static IEnumerable<tPerson> Get(int ticketId, bool ignoreRequester = false)
    {
        return ActionInvoker<ITicketParticipantService>.InvokeAction(Service => Service.Get(ticketId, ignoreRequester));
    }

    public static void Add(int ticketId, IEnumerable<int> personIds)
    {
        ActionInvoker<ITicketParticipantService>.InvokeAction(Service => Service.Add(ticketId, personIds));
    }

    public static void Remove(int ticketId, IEnumerable<int> personIds)
    {
        ActionInvoker<ITicketParticipantService>.InvokeAction(Service => Service.Remove(ticketId, personIds));
    }
}

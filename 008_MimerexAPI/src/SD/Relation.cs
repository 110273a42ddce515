using System.Collections.Generic;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.SD;

/// <summary>
/// Static entry points for relations between tickets and links between tickets and objects. Each
/// call resolves ITicketRelationService through ActionInvoker and returns its result.
/// callCustomAction decides whether the change raises the ticket-changed event for custom apps.
/// </summary>
public static class Relation
{
    public static int Create(int beginTicketId, int endTicketId, int ticketRelationTypeId, int personId)
    {
        return ActionInvoker<ITicketRelationService>.InvokeAction(Service => Service.Create(beginTicketId, endTicketId, ticketRelationTypeId, personId));
    }

    public static void CreateWithObject(int ticketId, int objectId, int personId, bool callCustomAction = true)
    {
        ActionInvoker<ITicketRelationService>.InvokeAction(Service => Service.CreateWithObject(ticketId, objectId, personId, callCustomAction));
    }

    public static void RemoveWithObjectsByIds(int ticketId, IEnumerable<int> ticketObjectIds, int personId, bool callCustomAction = true)
    {
        ActionInvoker<ITicketRelationService>.InvokeAction(Service => Service.RemoveWithObjectsByIds(ticketId, ticketObjectIds, personId, callCustomAction));
    }

    /// <summary>
    /// Removes one object's link from several tickets.
    /// </summary>
    public static void RemoveMultipleWithObject(IEnumerable<int> ticketIds, int objectId, int personId, bool callCustomAction = true)
    {
        ActionInvoker<ITicketRelationService>.InvokeAction(Service => Service.RemoveMultipleWithObject(ticketIds, objectId, personId, callCustomAction));
    }
}

/*
 * Ticket-related infrastructure lookups: critical, unhealthy or changed nodes, each capped by
 * maxCount, and an optional critical service section tile.
 */
using Mimerex.API.AI.Model;

namespace Mimerex.API.AI.Repository.Interfaces;

internal interface IIncidentEntityRepository
{
    IEnumerable<ObjectTile> GetCriticalServiceNodes(int ticketId, int maxCount);

    ServiceTile? GetCriticalServiceSection(int ticketId, int localeId);

    IEnumerable<ObjectTile> GetNodesWithBadHealth(int ticketId, int maxCount);

    IEnumerable<ObjectTile> GetNodesWithChanges(int ticketId, int maxCount);
}

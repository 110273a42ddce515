/*
 * Queries objects tied to a ticket: critical service nodes, nodes with bad health and nodes with
 * changes, each capped by maxCount. It also returns the critical service section in a given
 * locale.
 */
using Mimerex.API.AI.Model;

namespace Mimerex.API.AI.Repository
{
    internal interface IIncidentEntityRepository
    {
        IEnumerable<ObjectTile> GetCriticalServiceNodes(int ticketId, int maxCount);
        ServiceTile GetCriticalServiceSection(int ticketId, int localeId);
        IEnumerable<ObjectTile> GetNodesWithBadHealth(int ticketId, int maxCount);
        IEnumerable<ObjectTile> GetNodesWithChanges(int ticketId, int maxCount);
    }
}

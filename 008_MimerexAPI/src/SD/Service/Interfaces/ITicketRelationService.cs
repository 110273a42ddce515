/*
 * Manages relations between two tickets by relation type, and links tickets to objects or nodes.
 * Several operations come in both a synchronous and an async form that takes a CancellationToken.
 * Create and UpdateAsync return an int and accept either raw ids or a TicketRelationModel.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Service.Interfaces;

public interface ITicketRelationService
{
    int Create(int beginTicketId, int endTicketId, int ticketRelationTypeId, int personId);
    /// <summary>
    /// callCustomAction defaults to true here, but the async CreateWithObjectAsync requires its
    /// callAutoAction flag.
    /// </summary>
    void CreateWithObject(int ticketId, int objectId, int createdPersonId, bool callCustomAction = true);
    Task RemoveWithObjectsByIdsAsync(int ticketId, IEnumerable<int> ticketObjectIds, int removedPersonId, bool callCustomAction, CancellationToken cancellationToken);
    /// <summary>
    /// Removes the link to one node from many tickets at once.
    /// </summary>
    void RemoveMultipleWithObject(IEnumerable<int> ticketIds, int nodeId, int removedPersonId, bool callCustomAction);
    /// <summary>
    /// Takes the full set of object ids for a ticket rather than separate lists to add and remove.
    /// </summary>
    void SynchronizeWithObjectsByObjectIds(int ticketId, IEnumerable<int> objectIds, int changedPersonId, bool callCustomAction);
    IEnumerable<TicketRelation> GetByTicketId(int chilTicketId);
    IEnumerable<int> GetLinkedNodes(int ticketId);
    /// <summary>
    /// Synchronous counterpart of RemoveWithObjectsByIdsAsync, and takes the same arguments apart
    /// from the token.
    /// </summary>
    void RemoveWithObjectsByIds(int ticketId, IEnumerable<int> ticketObjectIds, int removedPersonId, bool callCustomAction);
    Task CreateWithObjectAsync(int ticketId, int objectId, int createdPersonId, bool callAutoAction, CancellationToken cancellationToken);
    Task RemoveAsync(int relationId, int personId, CancellationToken cancellationToken);
    /// <summary>
    /// This overload takes raw ids, and the next one takes a TicketRelationModel. Both return an
    /// int.
    /// </summary>
    Task<int> UpdateAsync(int id, int beginTicketId, int endTicketId, int ticketRelationTypeId, int personId, CancellationToken cancellationToken);
    Task<int> UpdateAsync(Mimerex.API.SD.Model.Ticket.TicketRelation.TicketRelationModel model, int personId, CancellationToken cancellationToken);
    int Create(Mimerex.API.SD.Model.Ticket.TicketRelation.TicketRelationModel model, int personId);
}

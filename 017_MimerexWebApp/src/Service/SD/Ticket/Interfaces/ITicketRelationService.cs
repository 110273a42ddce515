using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.SD.Model.Ticket.TicketRelation;

namespace Mimerex.WebApp.Service.SD.Ticket.Interfaces;

/// <summary>
/// Relations between tickets and the models for adding and editing them.
/// </summary>
public interface ITicketRelationService
{
    /// <summary>
    /// Get Initial Ticket Relation Model for add View
    /// </summary>
    /// <param name="endTicketId"></param>
    /// <param name="endTicketDisplayName"></param>
    Task<TicketRelationModel> GetRelationModelForAddAsync(int? endTicketId, string endTicketDisplayName, CancellationToken cancellationToken);

    /// <summary>
    /// Get Ticket Relation Model for edit View
    /// </summary>
    /// <param name="id"></param>
    /// <param name="endTicketId"></param>
    Task<TicketRelationModel> GetRelationModelForEditAsync(int id, int endTicketId, CancellationToken cancellationToken);

    /// <summary>
    /// Counts a ticket's relations as seen by the given person.
    /// </summary>
    Task<int> GetCountAsync(int ticketId, int personId, CancellationToken cancellationToken);

    TicketRelationModel GetRelationModel();

    /// <summary>
    /// Loads one relation by its composite id.
    /// </summary>
    TicketRelationModel GetByCompositeId(int relCompositeId);

    Task<IEnumerable<TicketRelationTypeItemModel>> GetTicketRelationTypeItemModelsAsync(CancellationToken cancellationToken);
}

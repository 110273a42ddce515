/*
 * Persists GraphSubscription records. It creates records and returns an int id, looks them up by
 * local int id or by Graph subscription string id, lists those due for processing, changes status
 * by GraphSubscriptionStatusId and performs full updates. Unlike the other members, CreateAsync
 * and UpdateAsync take no cancellation token.
 */
using Mimerex.API.Common.Model.Database;
using System.Threading;

namespace Mimerex.API.Common.Service.Interfaces;

public interface IGraphSubscriptionService
{
    Task<int> CreateAsync(GraphSubscription graphSubscription);
    Task<GraphSubscription> GetByIdAsync(int id, CancellationToken cancellationToken);
    Task<GraphSubscription> GetByGraphSubscriptionIdAsync(string graphSubscriptionId, CancellationToken cancellationToken);
    Task<IEnumerable<GraphSubscription>> GetAllForPocessingAsync(CancellationToken cancellationToken);
    Task UpdateStatusAsync(int id, GraphSubscriptionStatus.GraphSubscriptionStatusId graphSubscriptionStatusId, CancellationToken cancellationToken);
    Task UpdateAsync(GraphSubscription graphSubscription);
}

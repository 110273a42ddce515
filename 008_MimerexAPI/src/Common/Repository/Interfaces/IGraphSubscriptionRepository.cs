/*
 * Declares storage for Graph subscription records. Creation returns an int id, and a record can be
 * found either by that id or by a separate string subscription id.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.Common.Repository.Interfaces;

public interface IGraphSubscriptionRepository
{
    Task<int> CreateAsync(GraphSubscription graphSubscription);
    Task<GraphSubscription> GetByIdAsync(int id, CancellationToken cancellationToken);
    Task<GraphSubscription> GetByGraphSubscriptionIdAsync(string graphSubscriptionId, CancellationToken cancellationToken);
    Task<IEnumerable<GraphSubscription>> GetAllForPocessingAsync(CancellationToken cancellationToken);
    /// <summary>
    /// Status is set from the enum nested in GraphSubscriptionStatus, in both sync and async forms.
    /// </summary>
    void UpdateStatus(int id, GraphSubscriptionStatus.GraphSubscriptionStatusId graphSubscriptionStatusId);
    Task UpdateStatusAsync(int id, GraphSubscriptionStatus.GraphSubscriptionStatusId graphSubscriptionStatusId, CancellationToken cancellationToken);
    Task UpdateAsync(GraphSubscription graphSubscription);
}

/*
 * Declares storage for mail records tied to a Graph subscription and keyed by a string message id:
 * insertion, lookup of unprocessed records, marking them processed or failed, and deletion.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.Common.Repository.Interfaces;

public interface IGraphMailInfoRepository
{
    Task InsertAsync(GraphMailInfo message);
    Task<IEnumerable<GraphMailInfo>> GetUnprocessedByGraphSubscriptionIdAsync(int graphSubscriptionId, CancellationToken cancellationToken);
    Task<GraphMailInfo> GetByMessageIdAsync(string messageId, CancellationToken cancellationToken);
    Task UpdateDateProcessedAsync(DateTime date, string messageId, CancellationToken cancellationToken);
    Task DeleteByMessageIdAsync(string messageId, CancellationToken cancellationToken);
    Task UpdateMailErrorDataAsync(string messageId, string errorMessage, CancellationToken cancellationToken);
    Task DeleteByGraphSubscriptionIdAsync(int graphSubscriptionId, CancellationToken cancellationToken);
    /// <summary>
    /// Cleanup takes two thresholds, an error-count limit and an age in hours, rather than explicit
    /// message ids.
    /// </summary>
    Task DeleteUnnecesaryMessagesAsync(int maxErrorCount, int maxHoursForMessages, CancellationToken cancellationToken);
}

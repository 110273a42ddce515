/*
 * Tracks mail messages received through a Graph subscription, keyed by message id. It lists the
 * unprocessed messages of a subscription, inserts or updates them, records error text, and deletes
 * them by message or by subscription. DeleteUnnecessaryMessagesAsync takes a maximum error count
 * and a maximum age in hours.
 */
using Mimerex.API.Common.Model.Database;
using System.Threading;

namespace Mimerex.API.Common.Service.Interfaces;

public interface IGraphMailInfoService
{
    Task<IEnumerable<GraphMailInfo>> GetUnprocessedByGraphSubscriptionIdAsync(int graphSubscriptionId, CancellationToken cancellationToken);
    Task InsertOrUpdateAsync(string messageId, CancellationToken cancellationToken);
    Task InsertAsync(GraphMailInfo message, CancellationToken cancellationToken);
    Task DeleteByMessageIdAsync(string messageId, CancellationToken cancellationToken);
    Task InsertOrUpdateMailErrorDataAsync(string messageId, string errorMessage, CancellationToken cancellationToken);
    Task DeleteByGraphSubscriptionIdAsync(int graphSubscriptionId, CancellationToken cancellationToken);
    Task DeleteUnnecessaryMessagesAsync(int maxErrorCount, int maxHoursForMessages, CancellationToken cancellationToken);
}

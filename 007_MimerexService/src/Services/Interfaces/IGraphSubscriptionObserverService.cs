/*
 * Checks Graph subscriptions using two caller-owned maps, one of failures keyed by string and one
 * of activation failures keyed by int.
 */
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;

namespace Mimerex.Service.Services.Interfaces
{
    public interface IGraphSubscriptionObserverService
    {
        Task RunCheckAsync(IDictionary<string, int> failedSubs, IDictionary<int, int> failedSubActivations, CancellationToken cancellationToken);
    }
}

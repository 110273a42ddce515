/*
 * Each method logs its arguments at trace level and then awaits the matching repository call,
 * returning whatever the repository returns without checks or changes. Reads and the status update
 * pass the caller's cancellation token through, while create and full update do not take one.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using NLog;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;

namespace Mimerex.API.Common.Service
{
    /// <summary>
    /// Thin pass-through to the subscription repository with trace logging.
    /// </summary>
    internal class GraphSubscriptionService : ServiceBase, IGraphSubscriptionService
    {
        /// <summary>
        /// Assigned only in the constructor, and every method here delegates to it, so a null
        /// repository fails on the first call rather than at construction.
        /// </summary>
        private IGraphSubscriptionRepository graphApiSubscriptionRepository;

        public GraphSubscriptionService(IGraphSubscriptionRepository graphApiSubscriptionRepository)
        {
            this.graphApiSubscriptionRepository = graphApiSubscriptionRepository;
        }

        /// <summary>
        /// The int comes straight from the repository's CreateAsync; this method adds nothing to it
        /// and offers no cancellation token.
        /// </summary>
        public async Task<int> CreateAsync(GraphSubscription graphSubscription)
        {
            Log.Trace("{GraphSubscription}", graphSubscription);

            return await graphApiSubscriptionRepository.CreateAsync(graphSubscription);
        }

        public async Task<GraphSubscription> GetByIdAsync(int id, CancellationToken cancellationToken)
        {
            Log.Trace("{Id}", id);

            return await graphApiSubscriptionRepository.GetByIdAsync(id, cancellationToken);
        }

        /// <summary>
        /// Takes the string id, unlike GetByIdAsync which takes the integer id.
        /// </summary>
        public async Task<GraphSubscription> GetByGraphSubscriptionIdAsync(string graphSubscriptionId, CancellationToken cancellationToken)
        {
            Log.Trace("{GraphSubscriptionId}", graphSubscriptionId);

            return await graphApiSubscriptionRepository.GetByGraphSubscriptionIdAsync(graphSubscriptionId, cancellationToken);
        }

        /// <summary>
        /// The only method here that writes no trace entry before delegating; which subscriptions
        /// count as ready for processing is decided by the repository.
        /// </summary>
        public async Task<IEnumerable<GraphSubscription>> GetAllForPocessingAsync(CancellationToken cancellationToken)
        {
            return await graphApiSubscriptionRepository.GetAllForPocessingAsync(cancellationToken);
        }

        public async Task UpdateStatusAsync(int id, GraphSubscriptionStatus.GraphSubscriptionStatusId graphSubscriptionStatusId, CancellationToken cancellationToken)
        {
            Log.Trace("{Id} {GraphSubscriptionStatusId}", id, graphSubscriptionStatusId);

            await graphApiSubscriptionRepository.UpdateStatusAsync(id, graphSubscriptionStatusId, cancellationToken);
        }

        /// <summary>
        /// Like CreateAsync, takes no cancellation token, so a caller cannot cancel this write
        /// through the service.
        /// </summary>
        public async Task UpdateAsync(GraphSubscription graphSubscription)
        {
            Log.Trace("{GraphSubscription}", graphSubscription);

            await graphApiSubscriptionRepository.UpdateAsync(graphSubscription);
        }
    }
}

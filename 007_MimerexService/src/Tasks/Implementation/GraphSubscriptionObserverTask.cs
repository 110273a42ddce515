/*
 * Runs IGraphSubscriptionObserverService.RunCheckAsync every 60 seconds while IsSDActivated
 * returns true. Each run passes two failure maps that belong to the task instance.
 */
using Mimerex.API.Common.Service;
using Mimerex.Service.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks.Implementation
{
    internal class GraphSubscriptionObserverTask(ILogger<GraphSubscriptionObserverTask> logger,
        IServiceScopeFactory serviceScopeFactory,
        IActivationKeyService activationKeyService, IGraphSubscriptionObserverService graphSubscriptionObserverService)
        : PeriodicAfterPreviousTask(logger, serviceScopeFactory, activationKeyService)
    {
        protected override int PeriodSeconds => 60;
        protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

        /// <summary>
        /// Both maps are created once per task instance and passed by reference on every run, so
        /// whatever RunCheckAsync stores in them stays for later runs.
        /// </summary>
        public IDictionary<string, int> FailedSubs = new Dictionary<string, int>();
        public IDictionary<int, int> FailedSubActivations = new Dictionary<int, int>();

        public override async Task Action(CancellationToken cancellationToken)
        {
            try
            {
                logger.LogInformation("Running check for changes in Microsoft Graph subscriptions.");

                // Exceptions, including an OperationCanceledException from the token, are logged
                // and not rethrown, so Action returns normally whatever RunCheckAsync does.
                await graphSubscriptionObserverService.RunCheckAsync(FailedSubs, FailedSubActivations, cancellationToken);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error in GraphSubscriptionObserverTask.");
            }
        }

        #region OVERRIDES
        public override bool IsActivated()
        {
            logger.LogDebug("Checking activation.");

            return this.IsSDActivated();
        }
        #endregion
    }
}

/*
 * Every 60 seconds, counted from the end of the previous run, passes two failure-count
 * dictionaries to the subscription observer service, and logs any exception instead of letting it
 * escape Action. The dictionaries are fields of this task, so whatever the service stores in them
 * carries over from one run to the next; one is keyed by string and the other by int.
 */
using Mimerex.API.Common.Service.Interfaces;

namespace Mimerex.Service.Tasks
{
    internal class GraphSubscriptionObserverTask : PeriodicAfterPreviousTask
    {
        private readonly IGraphSubscriptionObserverService graphSubscriptionObserverService;

        public IDictionary<string, int> FailedSubs = new Dictionary<string, int>();
        public IDictionary<int, int> FailedSubActivations = new Dictionary<int, int>();

        protected override int PeriodSeconds => 60;
        protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

        public GraphSubscriptionObserverTask(ILogger<GraphSubscriptionObserverTask> logger, IServiceScopeFactory serviceScopeFactory,
            IActivationKeyService activationKeyService, IGraphSubscriptionObserverService graphSubscriptionObserverService) : base(logger, serviceScopeFactory, activationKeyService)
        {
            this.graphSubscriptionObserverService = graphSubscriptionObserverService;
        }

        public async override Task Action(CancellationToken cancellationToken)
        {
            try
            {
                logger.LogInformation("Running check for changes in Microsoft Graph subscriptions.");

                // The same two dictionary instances are passed on every run.
                await graphSubscriptionObserverService.RunCheckAsync(FailedSubs, FailedSubActivations, cancellationToken);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Error in GraphSubscriptionObserverTask.");
            }
        }

        protected override bool IsActivatedCore()
        {
            logger.LogDebug("Checking activation.");

            // Only the IsSDActivated check gates this task.
            return IsSDActivated();
        }
    }
}

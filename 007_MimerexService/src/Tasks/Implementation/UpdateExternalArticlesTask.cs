/*
 * Updates knowledge-base articles from SharePoint through ISharePointExtractorService on the
 * interval set by ServiceDesk_PeriodicActionIntervalMinutes. IsActivatedCore decides activation
 * from the MimerexSD_KnowledgeBase module alone. Action also requires SharePoint to be enabled
 * with a non-empty path and Azure OpenAI to be enabled.
 */
using Mimerex.API.Common.Service;
using static Mimerex.Global.ModuleInfo;
using Mimerex.Service.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks.Implementation
{
    internal class UpdateExternalArticlesTask(ILogger<UpdateExternalArticlesTask> logger,
        IServiceScopeFactory serviceScopeFactory,
        IActivationKeyService activationKeyService, ISharePointExtractorService sharePointExtractorService, IPropertyService propertyService) : PeriodicAfterPreviousTask(logger, serviceScopeFactory, activationKeyService)
    {
        private readonly ISharePointExtractorService sharePointExtractorService = sharePointExtractorService;
        private readonly IPropertyService propertyService = propertyService;

        protected override int PeriodSeconds => propertyService.ServiceDesk_PeriodicActionIntervalMinutes * 60; //default 15min

        protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

        protected override int CheckPeriodSeconds => 60; //if changed, CheckMinute orientation won't work

        protected override bool IsActivatedCore()
        {
            logger.LogDebug("Checking activation.");

            return activationKeyService.IsModuleActivated(ModuleId.MimerexSD_KnowledgeBase);
        }

        public override Task Action(CancellationToken cancellationToken)
        {
            try
            {
                // The module check is repeated here besides IsActivatedCore; if any of the four
                // conditions fails, a completed task is returned and nothing is updated.
                if (!activationKeyService.IsModuleActivated(ModuleId.MimerexSD_KnowledgeBase) || !propertyService.KnowledgeBase_Sharepoint_Enabled || string.IsNullOrEmpty(propertyService.KnowledgeBase_Sharepoint_Path) || !propertyService.AzureOpenAI_Enabled)
                {
                    return Task.CompletedTask;
                }

                // The method is not async, so the catch covers only exceptions thrown before
                // UpdateArticlesAsync hands back its task; a failure that faults the returned task
                // reaches whoever awaits Action.
                return sharePointExtractorService.UpdateArticlesAsync(cancellationToken);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Creating index for external articles failed.");
            }

            // Reached only after an exception was caught and logged.
            return Task.CompletedTask;
        }
    }
}

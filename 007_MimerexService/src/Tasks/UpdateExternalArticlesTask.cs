/*
 * Refreshes articles extracted from SharePoint on a period taken from configuration. It does this
 * only when the ServDesk_Servdesk module is activated and the SharePoint knowledge base and Azure
 * OpenAI settings are on. Exceptions during the update are logged and not rethrown.
 */
using Mimerex.Global;
using Mimerex.API.Common.Service.Interfaces;

namespace Mimerex.Service.Tasks
{
    internal class UpdateExternalArticlesTask : PeriodicAfterPreviousTask
    {
        private readonly ISharePointExtractorService sharePointExtractorService;
        private readonly IPropertyService propertyService;

        public UpdateExternalArticlesTask(ILogger<UpdateExternalArticlesTask> logger, IServiceScopeFactory serviceScopeFactory, IActivationKeyService activationKeyService,
            ISharePointExtractorService sharePointExtractorService, IPropertyService propertyService) : base(logger, serviceScopeFactory, activationKeyService)
        {
            this.sharePointExtractorService = sharePointExtractorService;
            this.propertyService = propertyService;
        }

        /// <summary>
        /// Recomputed on each access from a minutes setting, so 15 minutes gives 900 seconds, and a
        /// changed setting takes effect on the next read.
        /// </summary>
        protected override int PeriodSeconds => propertyService.ServiceDesk_PeriodicActionIntervalMinutes * 60;
        protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;
        /// <summary>
        /// Fixed at 60 seconds, independent of the configured period above.
        /// </summary>
        protected override int CheckPeriodSeconds => 60;

        protected override bool IsActivatedCore()
        {
            logger.LogDebug("Checking activation.");

            return activationKeyService.IsModuleActivated(ModuleInfo.ModuleId.ServDesk_Servdesk);
        }

        public override async Task Action(CancellationToken cancellationToken)
        {
            try
            {
                // The module is checked again at run time. A disabled SharePoint knowledge base,
                // an empty path or disabled Azure OpenAI makes the run return without doing
                // anything or logging.
                if (!activationKeyService.IsModuleActivated(ModuleInfo.ModuleId.ServDesk_Servdesk) ||
                    !propertyService.KnowledgeBase_Sharepoint_Enabled ||
                    string.IsNullOrEmpty(propertyService.KnowledgeBase_Sharepoint_Path) ||
                    !propertyService.AzureOpenAI_Enabled)
                {
                    return;
                }

                await sharePointExtractorService.UpdateArticlesAsync(cancellationToken);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Creating index for external articles failed.");
            }
        }
    }
}

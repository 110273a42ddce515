/*
 * Sends SLA alert mail as a periodic task whose interval comes from a property-service setting,
 * with a check every 60 seconds. Activation is refused only when Azure AD login is in use but no
 * tenant id is configured; in every other case the task runs. Each run hands the work to the alert
 * service and logs any failure instead of rethrowing it.
 */
using Mimerex.Service.Services;
using Microsoft.Extensions.Logging;
using NCrontab;
using System.Security.Cryptography.X509Certificates;

namespace Mimerex.Service.Tasks.Implementation
{
    public class MailSendAlertAction : PeriodicAfterPreviousTask
    {
        private readonly IMailSendAlertService mailSendAlertService;
        private readonly IPropertyService propertyService;
        private readonly IAzureAdService azureAdService;

        /// <summary>
        /// The setting is in minutes, so 15 yields 60 * 15 = 900 seconds; it is read again each
        /// time this property is evaluated.
        /// </summary>
        protected override int PeriodSeconds => 60 * propertyService.ServiceDesk_SendSlaAlertIntervalMinutes;

        protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

        protected override int CheckPeriodSeconds => 60;

        public MailSendAlertAction(
            ILogger<MailSendAlertAction> logger,
            IMailSendAlertService mailSendAlertService,
            IPropertyService propertyService,
            IAzureAdService azureAdService) : base(logger)
        {
            this.mailSendAlertService = mailSendAlertService;
            this.propertyService = propertyService;
            this.azureAdService = azureAdService;
        }

        public override bool IsActivated()
        {
            logger.LogInformation("Checking activation.");

            if (azureAdService.ShouldUseAADLogin() && !azureAdService.IsTenantIdConfigured())
            {
                logger.LogWarning("Azure TenantId is not configured, send SLA alerts skipped.");

                return false;
            }

            return true;
        }

        public override Task Action(CancellationToken cancellationToken)
        {
            try
            {
                // Exceptions are logged here, so the returned task completes normally even after a
                // failed send.
                mailSendAlertService.ProcessAndSendAlerts();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error during sending SLA alerts.");
            }

            return Task.CompletedTask;
        }
    }
}

/*
 * Runs one pass of SLA alert rule processing and sending by calling
 * SlaAlertRule.ProcessAndSendAlerts. It does no logging or error handling of its own.
 */
using Microsoft.Extensions.Logging;
using Mimerex.API.SD;
using static Mimerex.API.AM.Model.Detection.HwInventoryDevice;
using Mimerex.Service.Repository;


namespace Mimerex.Service.Services.Implementation
{
    internal class MailSendAlertService : ServiceBase, IMailSendAlertService
    {
        public MailSendAlertService(ILogger<MailSendAlertService> logger) : base(logger) { }

        public void ProcessAndSendAlerts()
        {
            SlaAlertRule.ProcessAndSendAlerts();
        }
    }
}

/*
 * Receives Cisco Meraki webhook POSTs without authentication, rejects them unless the monitoring
 * connectors module is activated, reads the raw body and hands it to the webhook service. The
 * string the service returns chooses the response: null is treated as an invalid shared secret
 * (401), a non-empty string is logged and returned with 200, and an empty string yields 204.
 */
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Global;
using static Mimerex.Global.ModuleInfo;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Services.Connectors.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using NLog;
using System.IO;
using System.Threading.Tasks;

namespace Mimerex.RestApi.Controllers.Connectors
{
    [AllowAnonymous]
    public class CiscoMerakiCallbackController : ControllerBase
    {
        private readonly ICiscoMerakiWebhookService ciscoMerakiWebhookService;
        private readonly IActivationKeyService activationKeyService;
        private readonly ITenantLogService tenantLogService;

        public CiscoMerakiCallbackController(ICiscoMerakiWebhookService ciscoMerakiWebhookService, IActivationKeyService activationKeyService, ITenantLogService tenantLogService)
        {
            this.ciscoMerakiWebhookService = ciscoMerakiWebhookService;
            this.activationKeyService = activationKeyService;
            this.tenantLogService = tenantLogService;
        }

        [Route("Connectors/CiscoMerakiCallback")]
        [HttpPost]
        public async Task<IActionResult> Post()
        {
            // Checked before the body is read, so an inactive module fails with ForbiddenException
            // whatever the payload.
            if (!activationKeyService.IsModuleActivated(ModuleId.MONITORING_CONNECTORS))
            {
                throw new ForbiddenException("Monitoring Connectors module is not activated.");
            }

            Logger log = LogManager.GetCurrentClassLogger();

            // Buffering and rewinding to position 0 let the whole body be read even if something
            // earlier in the pipeline already read the stream.
            Request.EnableBuffering();
            Request.Body.Position = 0;
            var body = await new StreamReader(Request.Body).ReadToEndAsync();

            string result = await ciscoMerakiWebhookService.ProcessWebhookData(body);

            // Null and empty mean different things here, so this test must come before the
            // IsNullOrEmpty check.
            if (result == null)
            {
                string statusDescr = "Cisco Meraki webhook callback: Invalid sharedSecret.";
                tenantLogService.GetDiagnosticsLogger().Warn(statusDescr);
                return Unauthorized(statusDescr);
            }

            if (!string.IsNullOrEmpty(result))
            {
                string statusDescr = "Cisco Meraki webhook callback: " + result;
                log.Info(statusDescr);
                tenantLogService.GetDiagnosticsLogger().Warn(statusDescr);
                return Ok(result);
            }

            // Reached only when the service returns an empty string.
            return NoContent();
        }
    }
}

/*
 * Exposes anonymous agent endpoints under "v1/agent": a version lookup, an installer lookup, a
 * next-scheduled-scan query and a scan upload, each handing its work to the agent service. The
 * next-scan query checks its input in a fixed order: the body must be present, then the version
 * must parse and meet the minimum, and only then is the Agent module activation checked. The scan
 * upload checks only for a body with a positive ScanId. On success it returns 204 No Content.
 */
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Global;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Services.AM.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Mimerex.RestApi.Controllers
{
    /// <summary>
    /// Controller for all agent related APIs.
    /// </summary>
    [AllowAnonymous]
    public class AgentController(IAgentService agentService, IActivationKeyService activationKeyService) : BaseApiController
    {
        /// <summary>
        /// Minmum supported agent version.
        /// </summary>
        private static readonly Version MinimumAgentVersion = new Version(26, 4);
        /// <summary>
        /// Shared prefix for every route in this controller, so changing it moves all four
        /// endpoints together.
        /// </summary>
        private const string AgentRoutePrefix = "v1/agent";

        [HttpGet(AgentRoutePrefix)]
        public IActionResult Get()
        {
            return Ok(agentService.GetVersion());
        }

        [HttpGet(AgentRoutePrefix + "/installer")]
        public IActionResult GetInstaller()
        {
            return Ok(agentService.GetInstaller());
        }

        [HttpPost(AgentRoutePrefix + "/nextScheduledScan")]
        public async Task<IActionResult> PostAgentNextScheduledScan([FromBody] AgentData agentData, CancellationToken cancellationToken)
        {
            if (agentData == null)
            {
                return BadRequest("Necessary scan data not found.");
            }
            // Version comparison works component by component, so "26.4" and "26.10" pass while
            // "26.3.9" fails. A null, empty or non-numeric string such as "abc" fails TryParse,
            // and all of these return the same 400.
            if(string.IsNullOrEmpty(agentData.AgentVersion) || !Version.TryParse(agentData.AgentVersion, out var agentVersion) || agentVersion < MinimumAgentVersion)
            {
                return BadRequest($"Unsupported agent version. Minimum supported version is {MinimumAgentVersion}.");
            }
            // Activation is checked after validation, so a malformed request gets a 400 even when
            // the module is not activated.
            if(!activationKeyService.IsModuleActivated(ModuleInfo.ModuleId.Agent))
            {
                throw new ForbiddenException($"Missing activation key for {ModuleInfo.GetOfficialName(ModuleInfo.ModuleId.Agent)} module.");
            }
            AgentNextScheduledScan result = await agentService.GetNextScheduledScanAsync(agentData, cancellationToken);
            return Ok(result);
        }

        [HttpPost(AgentRoutePrefix + "/scan")]
        public async Task<IActionResult> PostAgentScan([FromBody] AgentScan agentScan, CancellationToken cancellationToken)
        {
            if(agentScan == null)
            {
                return BadRequest("Necessary scan data not found.");
            }
            // Zero and negative ids are treated the same as an absent ScanId.
            if (agentScan.ScanId <= 0)
            {
                return BadRequest("ScanId not found in the passed data.");
            }

            await agentService.ProcessAgentScanAsync(agentScan, cancellationToken);

            return NoContent();
        }
    }
}

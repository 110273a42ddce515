/*
 * Sends telemetry on a CronUtils schedule built from a random hour, two "*" fields and "1". The
 * task is activated only for a non-demo organization with telemetry not disabled. That
 * organization also needs a non-testing Service module (or, failing that, Service MaintenancePlus)
 * or a non-testing SAMA module.
 */
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Mimerex.Service.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;
using ITelemetryService = Mimerex.Service.Services.Interfaces.ITelemetryService;

namespace Mimerex.Service.Tasks;

/// <summary>
/// Periodical task for sending telemetry data.
/// </summary>
internal class SendTelemetryTask : PeriodicAtTimeTask
{
    private readonly ITelemetryService telemetryService;
    private readonly IPropertyService propertyService;

    public SendTelemetryTask(ILogger<SendTelemetryTask> logger, IServiceScopeFactory serviceScopeFactory, ITelemetryService telemetryService, IActivationKeyService activationService, IPropertyService propertyService)
        : base(logger, serviceScopeFactory, activationService)
    {
        this.telemetryService = telemetryService;
        this.propertyService = propertyService;
    }

    protected override string Schedule
    {
        get
        {
            // Random.Next excludes its upper bound, so the hour is between 0 and 22. The hour is
            // drawn again on every read of Schedule.
            string hour = Random.Shared.Next(0, 23).ToString();
            return CronUtils.GetExpressionWithRandomMinute(hour, "*", "*", "1");
        }
    }

    protected override bool IsActivatedCore()
    {
        logger.LogDebug("Checking activation.");

        // Falls back to the MaintenancePlus module only when GetModule returns null for the
        // Service module.
        var spModule = activationKeyService.GetModule(Global.ModuleInfo.Module_Service.ModuleId) ?? activationKeyService.GetModule(Global.ModuleInfo.Module_Service_MaintenancePlus.ModuleId);
        var samModule = activationKeyService.GetModule(Global.ModuleInfo.Module_SAMA.ModuleId);
        var isDemo = activationKeyService.OrganizationName == DemoOrganizationName;

        // Example: not demo, telemetry enabled, no service module and a SAMA module with Testing
        // false gives true. The same case with Testing true gives false.
        return !isDemo && !propertyService.DisableTelemetry && ((spModule != null && spModule.Testing is false) || (samModule != null && samModule.Testing is false));
    }

    public override async Task Action(CancellationToken cancellationToken)
    {
        await telemetryService.SendTelemetryAsync(cancellationToken);
    }
}

/*
 * Tries every 30 minutes to register the customer when needed. It is active only for installations
 * licensed for service desk, the mobile app or extended inventory, and only when the organization
 * is not the demo organization. Action hands back the service's own task, so its failures are not
 * caught here.
 */
using Mimerex.API.Common.Service;
using Mimerex.Service.Services;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks.Implementation;

internal class RegisterCustomerTask : PeriodicAfterPreviousTask
{
    private readonly IRegisterCustomerService registerCustomerService;

    public RegisterCustomerTask(ILogger<RegisterCustomerTask> logger,
        IRegisterCustomerService registerCustomerService, IActivationKeyService activationService, IServiceScopeFactory serviceScopeFactory) :
        base(logger, serviceScopeFactory, activationService)
    {
        this.registerCustomerService = registerCustomerService;
    }

    protected override int PeriodSeconds => (int)TimeSpan.FromMinutes(30).TotalSeconds;
    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousStarted;
    /// <summary>
    /// The check interval equals the run period: both are 1800 seconds.
    /// </summary>
    protected override int CheckPeriodSeconds => PeriodSeconds;

    public override Task Action(CancellationToken cancellationToken)
    {
        return registerCustomerService.RegisterCustomerIfNeeded(cancellationToken);
    }

    public override bool IsActivated()
    {
        logger.LogDebug("Checking activation.");
        // Any one of the three modules suffices, and || stops at the first licensed one.
        var result = activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.MimerexServiceDesk) ||
               activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.ServiceDesk_MobileApp) ||
               activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.InventoryExtended);
        // Even a licensed installation is inactive when its organization name equals
        // DemoOrganizationName.
        return result && activationKeyService.OrganizationName != DemoOrganizationName;
    }
}

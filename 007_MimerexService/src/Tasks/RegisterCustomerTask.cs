/*
 * Registers the customer if needed every 30 minutes, counting the period from the start of the
 * previous run. Activation requires at least one of the Service, Service MaintenancePlus or SAMA
 * modules and an organization name that differs from DemoOrganizationName. Action returns the
 * service's task directly, so its exceptions reach whatever awaits Action.
 */
using Mimerex.API.Common.Service.Interfaces;
using static Mimerex.Global.ModuleInfo;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Tasks;

/// <summary>
/// Periodic task for registration customer.
/// </summary>
internal class RegisterCustomerTask : PeriodicAfterPreviousTask
{
    private readonly IRegisterCustomerService registerCustomerService;

    public RegisterCustomerTask(ILogger<RegisterCustomerTask> logger, IRegisterCustomerService registerCustomerService, IActivationKeyService activationService, IServiceScopeFactory serviceScopeFactory)
        : base(logger, serviceScopeFactory, activationService)
    {
        this.registerCustomerService = registerCustomerService;
    }

    /// <summary>
    /// TimeSpan.FromMinutes(30).TotalSeconds is 1800.0, which the cast turns into 1800.
    /// </summary>
    protected override int PeriodSeconds => (int)TimeSpan.FromMinutes(30).TotalSeconds;
    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousStarted;
    /// <summary>
    /// The check period equals the run period of 1800 seconds.
    /// </summary>
    protected override int CheckPeriodSeconds => PeriodSeconds;

    public override Task Action(CancellationToken cancellationToken)
    {
        return registerCustomerService.RegisterCustomerIfNeeded(cancellationToken);
    }

    protected override bool IsActivatedCore()
    {
        logger.LogDebug("Checking activation.");

        // Any one of the three modules is enough, and || stops at the first activated one.
        bool isActivated = activationKeyService.IsModuleActivated(Module_Service.ModuleId)
          || activationKeyService.IsModuleActivated(Module_Service_MaintenancePlus.ModuleId)
          || activationKeyService.IsModuleActivated(Module_SAMA.ModuleId);

        bool isDemo = activationKeyService.OrganizationName == DemoOrganizationName;

        return isActivated && !isDemo;
    }
}

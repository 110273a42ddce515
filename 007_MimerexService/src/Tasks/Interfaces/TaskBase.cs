/*
 * Base class for the background tasks that the planner runs. Subclasses supply the RunAsync loop
 * and the Action work, and may override IsActivatedCore, RunForced and CheckPeriodSeconds.
 * IsActivated wraps the core check so that any exception counts as not activated. The module
 * helpers combine licence checks from the activation key service.
 */
using Mimerex.API.Common.Service.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using static Mimerex.Global.ModuleInfo;

namespace Mimerex.Service.Tasks.Interfaces
{
	public abstract class TaskBase
	{
		protected const string DemoOrganizationName = "DEMO Organizace s.r.o.";
		protected readonly ILogger<TaskBase> logger;
		protected readonly IServiceScopeFactory serviceScopeFactory;
		protected readonly IActivationKeyService activationKeyService;

		/// <summary>
		/// Seconds each derived loop waits between checks for a due run.
		/// </summary>
		protected virtual int CheckPeriodSeconds { get; } = 5;

		public TaskBase(ILogger<TaskBase> logger, IServiceScopeFactory serviceScopeFactory, IActivationKeyService activationKeyService)
		{
			this.logger = logger;
			this.serviceScopeFactory = serviceScopeFactory;
			this.activationKeyService = activationKeyService;
		}

		public abstract Task RunAsync(CancellationToken cancellationToken);

		/// <summary>
		/// False on any error, so a failed settings read stops or skips the task. The planner then
		/// starts it again on a later check instead of losing it.
		/// </summary>
		public bool IsActivated()
		{
			try
			{
				return IsActivatedCore();
			}
			catch (Exception ex)
			{
				if (logger is not null)
				{
					logger.LogError(ex, "Cannot read activation settings for task type {TaskType}, task will be re-checked later.", GetType().FullName);
				}

				return false;
			}
		}

		protected virtual bool IsActivatedCore()
		{
			return true;
		}

		/// <summary>
		/// When true, the periodic loops run Action on the next check whatever the schedule says.
		/// </summary>
		public virtual bool RunForced()
		{
			return false;
		}

		public abstract Task Action(CancellationToken cancellationToken);

		/// <summary>
		/// True when either module is activated.
		/// </summary>
		protected bool IsSDActivated()
			=> activationKeyService.IsModuleActivated(ModuleId.ServiceDeskAnon)
			| activationKeyService.IsModuleActivated(ModuleId.SelfServiceWizardDesktop);

		protected bool IsAMActivated()
			=> activationKeyService.IsModuleActivated(ModuleId.ServiceDeskAnonAM);

		protected bool IsAMAutopilotActivated()
			=> activationKeyService.IsModuleActivated(ModuleId.AMBasic);

		protected bool IsObjectSortingAvailable()
			=> activationKeyService.IsModuleActivated(ModuleId.AMBasic)
			|| activationKeyService.IsModuleActivated(ModuleId.AMBasicBundle);
	}
}

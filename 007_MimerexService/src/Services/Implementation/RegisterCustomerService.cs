/*
 * Registers this installation with the SwLib web service and reports its version and license
 * usage. RegisterCustomerIfNeeded asks RegistrationRequired first, then sends the organization
 * name (or the web app URL), the database name, the locale and the string from
 * PrepareVersionAndLicenseInfo. The reply updates stored properties: a success clears the register
 * flag and failure time and records the success time; any failure records the failure time.
 * RegistrationRequired reads those same properties to decide when the next attempt is due.
 */
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.SwLibWs;
using Mimerex.Context.DB;
using Mimerex.Global;
using Mimerex.Service.Providers;
using Microsoft.Extensions.Logging;
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Services.Implementation;

internal class RegisterCustomerService : ServiceBase, IRegisterCustomerService
{
	private readonly IDbContext dbContext;
	private readonly IActivationKeyService activationService;
	private readonly ISwLibWsExternalService swLibWsExternalService;
	private readonly IPropertyService propertyService;
	private readonly ILocalizationService localizationService;
	private readonly IDateTimeProvider dateTimeProvider;
	private readonly IVersionProvider versionProvider;
	private readonly ICheckSettingsService checkSettingsService;

	public RegisterCustomerService(ILogger<RegisterCustomerService> logger, IDbContext dbContext, IActivationKeyService activationService, ISwLibWsExternalService swLibWsExternalService, IPropertyService propertyService, ILocalizationService localizationService, IDateTimeProvider dateTimeProvider, IVersionProvider versionProvider, ICheckSettingsService checkSettingsService) : base(logger)
	{
		this.dbContext = dbContext;
		this.activationService = activationService;
		this.swLibWsExternalService = swLibWsExternalService;
		this.propertyService = propertyService;
		this.localizationService = localizationService;
		this.dateTimeProvider = dateTimeProvider;
		this.versionProvider = versionProvider;
		this.checkSettingsService = checkSettingsService;
	}

	public async Task RegisterCustomerIfNeeded(CancellationToken cancellationToken)
	{
		if (!RegistrationRequired())
			return;

		try
		{
			// The scope supplies the connection whose database name is sent, and is disposed when
			// the try block ends.
			using var scope = dbContext.GetScope();
			var localeId = await localizationService.GetDbLocaleIdAsync(cancellationToken);
			string customer = activationService.OrganizationName;
			if (string.IsNullOrEmpty(customer))
				customer = propertyService.WebAppUrl;
			string versionInfo = PrepareVersionAndLicenseInfo();
			string db = scope.Connection.Database;

			var response = await swLibWsExternalService.RegisterCustomer(customer, db, versionInfo, localeId, cancellationToken);
			// Any other code counts as a failure, and its time delays the next attempt by the
			// retry interval.
			if (response == -3)
			{
				// (The webservice registration was successful)
				propertyService.RegisterCustomer = false;
				propertyService.RegisterCustomer_LastTime = dateTimeProvider.UtcNow;
				// Clearing the failure time keeps an old failure from delaying the next due
				// registration.
				propertyService.RegisterCustomer_LastFailedAttempt = null;
			}
			else
			{
				propertyService.RegisterCustomer_LastFailedAttempt = dateTimeProvider.UtcNow;
				logger.LogWarning("Error during customer registration. SwLib WS responded with code {code}.", response);
			}
		}
		catch (Exception ex)
		{
			// Exceptions are handled like a failed reply, so they also start the retry wait.
			propertyService.RegisterCustomer_LastFailedAttempt = dateTimeProvider.UtcNow;
			logger.LogError(ex, "Error during customer registration");
		}
	}

	private bool RegistrationRequired()
	{
		try
		{
			// Due when one of the three modules is active and either the register flag is set or
			// 30 days have passed since the last success. Example: with a 6-hour retry interval
			// and a failure 4 hours ago this returns false, and after 6 hours it returns true.
			if ((activationService.IsModuleActivated(ModuleInfo.ModuleId.SoftwareDiscovery) ||
				activationService.IsModuleActivated(ModuleInfo.ModuleId.ServiceDesk) ||
				activationService.IsModuleActivated(ModuleInfo.ModuleId.AssetManagement)) &&
				(propertyService.RegisterCustomer || propertyService.RegisterCustomer_LastTime.AddDays(30) <= dateTimeProvider.UtcNow))
			{
				if (propertyService.RegisterCustomer_LastFailedAttempt is { } lastFailed)
					return lastFailed.AddHours(propertyService.RegisterCustomer_RetryIntervalHours) <= dateTimeProvider.UtcNow;

				return true;
			}
		}
		catch (Exception ex)
		{
			// An exception while checking returns false, so no registration is attempted on that
			// run.
			logger.LogError(ex, "Error during customer registration");
		}

		return false;
	}

	private string PrepareVersionAndLicenseInfo()
	{
		// Passed to the count lookups as the cache duration for the computer and other-object
		// counts.
		var checkSettingsCacheDuration = TimeSpan.FromMinutes(10);

		string networkVersion = versionProvider.GetExecutingAssemblyVersion();
		// Builds a string such as the version followed by " u12/10 s3/5 exceeded": used/licensed
		// pairs for users, solvers, computers and other objects, with the suffix when any used
		// count is above its licensed count.
		var preparedString = new StringBuilder(networkVersion);

		try
		{
			bool licenseExceeded = false;
			// The combined license is read from the SoftwareDiscovery module id; if a module
			// object has a different type, the cast throws and the catch returns the string built
			// so far.
			var sdLic = (Mimerex.ActivationKey.Modules.ServiceDeskLicense)activationService.GetModule((int)ModuleInfo.ModuleId.ServiceDesk);
			var sdCombinedLic = (Mimerex.ActivationKey.Modules.ServiceDeskCombinedLicense)activationService.GetModule((int)ModuleInfo.ModuleId.SoftwareDiscovery);
			if (sdLic != null || sdCombinedLic != null)
			{
				int userCount = propertyService.ServiceDesk_UserCount;
				int licenseUserCount = GetUsersLicenseCount(sdLic, sdCombinedLic);
				int solverCount = propertyService.ServiceDesk_SolverCount;
				int licenseSolverCount = GetSolversLicenseCount(sdLic, sdCombinedLic);

				preparedString.Append($" u{userCount}/{licenseUserCount}");
				preparedString.Append($" s{solverCount}/{licenseSolverCount}");
				if (userCount > licenseUserCount || solverCount > licenseSolverCount)
					licenseExceeded = true;
			}

			var assetLic = (Mimerex.ActivationKey.Modules.AssetLicense)activationService.GetModule((int)ModuleInfo.ModuleId.AssetManagement);
			if (assetLic != null)
			{
				int computerCount = checkSettingsService.GetComputersCount(checkSettingsCacheDuration);
				int licenseComputerCount = assetLic.GetComputerCount();
				int otherObjectsCount = checkSettingsService.GetOtherObjectsCount(checkSettingsCacheDuration);
				int licenseOtherObjectCount = assetLic.GetOtherObjectCount();

				preparedString.Append($" c{computerCount}/{licenseComputerCount}");
				preparedString.Append($" o{otherObjectsCount}/{licenseOtherObjectCount}");
				if (computerCount > licenseComputerCount || otherObjectsCount > licenseOtherObjectCount)
					licenseExceeded = true;
			}

			if (licenseExceeded == true)
				preparedString.Append(" exceeded");
		}
		catch (Exception ex)
		{
			logger.LogError(ex, "Error during getting license info. May be incomplete.");
		}
		return preparedString.ToString();
	}

	/// <summary>
	/// A ServiceDesk license of type FTE or FTE_Empl wins with its object count; otherwise the
	/// combined license's user count is used, and with neither the result is 0. Example: a
	/// Solver-type license alone gives 0 licensed users, so any user count above 0 marks the
	/// license as exceeded.
	/// </summary>
	private static int GetUsersLicenseCount(ActivationKey.Modules.ServiceDeskLicense? sdLic, ActivationKey.Modules.ServiceDeskCombinedLicense? sdCombinedLic)
	{
		int licenseUserCount = 0;
		if (sdLic != null)
		{
			if (sdLic.GetActivationType() == ActivationKey.Modules.ServiceDeskLicense.SDActivationTypes.FTE ||
				sdLic.GetActivationType() == ActivationKey.Modules.ServiceDeskLicense.SDActivationTypes.FTE_Empl)
			{
				licenseUserCount = sdLic.GetObjectCount();
				return licenseUserCount;
			}
		}
		if (sdCombinedLic != null)
		{
			licenseUserCount = sdCombinedLic.GetUserCount();
		}

		return licenseUserCount;
	}

	/// <summary>
	/// Mirrors GetUsersLicenseCount for the Solver and Solver_Empl types and the combined license's
	/// solver count.
	/// </summary>
	private static int GetSolversLicenseCount(ActivationKey.Modules.ServiceDeskLicense? sdLic, ActivationKey.Modules.ServiceDeskCombinedLicense? sdCombinedLic)
	{
		int licenseSolverCount = 0;
		if (sdLic != null)
		{
			if (sdLic.GetActivationType() == ActivationKey.Modules.ServiceDeskLicense.SDActivationTypes.Solver ||
				sdLic.GetActivationType() == ActivationKey.Modules.ServiceDeskLicense.SDActivationTypes.Solver_Empl)
			{
				licenseSolverCount = sdLic.GetObjectCount();
				return licenseSolverCount;
			}
		}
		if (sdCombinedLic != null)
		{
			licenseSolverCount = sdCombinedLic.GetSolverCount();
		}

		return licenseSolverCount;
	}
}

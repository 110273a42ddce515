/*
 * Registers this installation with the SwLib web service when a Service Desk or Asset module is
 * activated. RegisterCustomerIfNeeded first asks RegistrationRequired, which weighs the
 * RegisterCustomer flag, the time of the last success and the time of the last failed attempt
 * against the retry interval. It then sends the organisation name or web app URL, the database
 * name, a version and license summary from PrepareVersionAndLicenseInfo, and the locale id. The
 * outcome is kept in properties. A reply of -3 clears the flag and counts as success, while any
 * other reply or an exception records a failed attempt that delays the next try.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Context.DB;
using Mimerex.Service.Providers.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Microsoft.Extensions.Logging;

using ModuleId = Mimerex.Global.ModuleInfo.ModuleId;
using ICheckSettingsService = Mimerex.API.Common.Service.Interfaces.ICheckSettingsService;

namespace Mimerex.Service.Services
{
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

    public RegisterCustomerService(ILogger<RegisterCustomerService> logger,
      IDbContext dbContext,
      IActivationKeyService activationService,
      ISwLibWsExternalService swLibWsExternalService,
      IPropertyService propertyService,
      ILocalizationService localizationService,
      IDateTimeProvider dateTimeProvider,
      IVersionProvider versionProvider,
      ICheckSettingsService checkSettingsService)
      : base(logger)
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

    /// <summary>
    /// Does not throw: every failure after the check is logged and recorded as a failed attempt.
    /// </summary>
    public async Task RegisterCustomerIfNeeded(CancellationToken cancellationToken)
    {
      if (!RegistrationRequired())
      {
        return;
      }

      try
      {
        // The scope supplies the connection whose database name is sent along with the
        // registration.
        using (var scope = dbContext.GetScope())
        {
          var idLct = await localizationService.GetDbLocaleIdAsync(cancellationToken);

          var clientCompany = activationService.OrganizationName;
          // An empty organisation name falls back to the web app URL.
          if (string.IsNullOrEmpty(clientCompany))
          {
            clientCompany = propertyService.WebAppUrl;
          }
          var clientInfo = PrepareVersionAndLicenseInfo();

          var dbName = scope.Connection.Database;
          var result = await swLibWsExternalService.RegisterCustomer(clientCompany, dbName, clientInfo, idLct, cancellationToken);

          // Only this code is treated as success; every other code, including 0 and positive
          // values, is recorded as a failure.
          const int alreadyRegistered = -3;
          if (result == alreadyRegistered)
          {
            // Already registered no matter what are the server setting -> success
            propertyService.RegisterCustomer = false;
            // This time starts the 30-day window checked in RegistrationRequired.
            propertyService.RegisterCustomer_LastTime = dateTimeProvider.UtcNow;
            propertyService.RegisterCustomer_LastFailedAttempt = null;
          }
          else
          {
            propertyService.RegisterCustomer_LastFailedAttempt = dateTimeProvider.UtcNow;
            logger.LogWarning("Error during customer registration. SwLib WS responded with code {code}.", result);
          }
        }
      }
      catch (Exception e)
      {
        propertyService.RegisterCustomer_LastFailedAttempt = dateTimeProvider.UtcNow;

        logger.LogError(e, "Error during customer registration");
      }
    }

    private bool RegistrationRequired()
    {
      bool registrationRequired;

      try
      {
        if (activationService.IsModuleActivated(ModuleId.a_ServiceDesk) ||
            activationService.IsModuleActivated(ModuleId.a_ModuleServiceDesk) ||
            activationService.IsModuleActivated(ModuleId.a_Asset))
        {
          // With the flag cleared and a success less than 30 days old, nothing is sent; for
          // example, a success on day 1 allows the next registration from day 31 on. Once that
          // window has passed, or while the flag is set, a recorded failure holds off the next
          // attempt.
          if (!propertyService.RegisterCustomer && propertyService.RegisterCustomer_LastTime.AddDays(30) > dateTimeProvider.UtcNow)
          {
            registrationRequired = false;
          }
          else if (propertyService.RegisterCustomer_LastFailedAttempt != null)
          {
            // Example: a failure at 10:00 with a 6-hour interval allows the next attempt from
            // 16:00 on.
            registrationRequired = propertyService.RegisterCustomer_LastFailedAttempt.Value
                .AddHours(propertyService.RegisterCustomer_RetryIntervalHours) <= dateTimeProvider.UtcNow;
          }
          else
          {
            registrationRequired = true;
          }
        }
        else
        {
          registrationRequired = false;
        }
      }
      catch (Exception e)
      {
        // An error while reading activation or properties skips registration for this call instead
        // of letting the exception propagate.
        logger.LogError(e, "Error during customer registration");
        registrationRequired = false;
      }

      return registrationRequired;
    }

    /// <summary>
    /// The result starts with the assembly version, followed by used/licensed counts, e.g. " u40/50
    /// s5/10 c120/100 o3/20 exceeded", where 120 computers above the 100 licensed adds the marker.
    /// </summary>
    private string PrepareVersionAndLicenseInfo()
    {
      // Counts from the settings service may be up to ten minutes old.
      var cacheDuration = TimeSpan.FromMinutes(10);

      var assemblyVersion = versionProvider.GetExecutingAssemblyVersion();

      var clientInfo = new StringBuilder(assemblyVersion);
      try
      {
        // Set when any used count is above its licensed count, which adds " exceeded" at the end.
        bool onlyExceedingLicenses = false;
        // Each module's license is cast to its type; a null leaves that module's counts out of the
        // summary.
        var sdLic = (ActivationKey.Modules.ServiceDeskLicense)activationService.GetModule((int)ModuleId.a_ModuleServiceDesk);
        var sdCombinedLic = (ActivationKey.Modules.ServiceDeskCombinedLicense)activationService.GetModule((int)ModuleId.a_ServiceDesk);
        if (sdLic != null || sdCombinedLic != null)
        {
          var usersCount = propertyService.ServiceDesk_UserCount;
          var usersLicCount = GetUsersLicenseCount(sdLic, sdCombinedLic);
          var solversCount = propertyService.ServiceDesk_SolverCount;
          var solversLicCount = GetSolversLicenseCount(sdLic, sdCombinedLic);
          clientInfo.Append($" u{usersCount}/{usersLicCount}");
          clientInfo.Append($" s{solversCount}/{solversLicCount}");

          if (usersCount > usersLicCount || solversCount > solversLicCount)
          {
            onlyExceedingLicenses = true;
          }
        }
        var assetLic = (ActivationKey.Modules.AssetLicense)activationService.GetModule((int)ModuleId.a_Asset);
        if (assetLic != null)
        {
          var computersCount = checkSettingsService.GetComputersCount(cacheDuration);
          var computersLicCount = assetLic.GetComputerCount();
          var objectsCount = checkSettingsService.GetOtherObjectsCount(cacheDuration);
          var objectsLicCount = assetLic.GetOtherObjectCount();
          clientInfo.Append($" c{computersCount}/{computersLicCount}");
          clientInfo.Append($" o{objectsCount}/{objectsLicCount}");

          if (computersCount > computersLicCount || objectsCount > objectsLicCount)
          {
            onlyExceedingLicenses = true;
          }
        }

        if (onlyExceedingLicenses)
        {
          clientInfo.Append(" exceeded");
        }
      }
      catch (Exception e)
      {
        // A failure partway keeps what was already appended, so the summary always starts with the
        // version but may lack later parts.
        logger.LogError(e, "Error during getting license info. May be incomplete.");
      }

      return clientInfo.ToString();
    }

    /// <summary>
    /// A plain Service Desk license wins only for activation types that include users. Otherwise
    /// the combined license's user count is used, and 0 when neither applies.
    /// </summary>
    private static int GetUsersLicenseCount(ActivationKey.Modules.ServiceDeskLicense sdLic, ActivationKey.Modules.ServiceDeskCombinedLicense sdCombinedLic)
    {
      int usersLicCount = 0;
      if (sdLic != null)
      {
        if (sdLic.GetActivationType() == ActivationKey.Modules.ServiceDeskLicense.SDActivationTypes.COMPUTERS_WITH_SOLVERS_AND_USERS ||
            sdLic.GetActivationType() == ActivationKey.Modules.ServiceDeskLicense.SDActivationTypes.USERS_WITH_SOLVERS)
        {
          usersLicCount = sdLic.GetObjectCount();
          return usersLicCount;
        }
      }
      if (sdCombinedLic != null)
      {
        usersLicCount = sdCombinedLic.GetUserCount();
      }

      return usersLicCount;
    }

    /// <summary>
    /// Mirrors GetUsersLicenseCount for solvers: the plain license wins for solver types, otherwise
    /// the combined license's count is used, and 0 when neither applies.
    /// </summary>
    private static int GetSolversLicenseCount(ActivationKey.Modules.ServiceDeskLicense sdLic, ActivationKey.Modules.ServiceDeskCombinedLicense sdCombinedLic)
    {
      int solversLicCount = 0;
      if (sdLic != null)
      {
        if (sdLic.GetActivationType() == ActivationKey.Modules.ServiceDeskLicense.SDActivationTypes.COMPUTERS_WITH_SOLVERS ||
            sdLic.GetActivationType() == ActivationKey.Modules.ServiceDeskLicense.SDActivationTypes.SOLVERS)
        {
          solversLicCount = sdLic.GetObjectCount();
          return solversLicCount;
        }
      }
      if (sdCombinedLic != null)
      {
        solversLicCount = sdCombinedLic.GetSolverCount();
      }

      return solversLicCount;
    }
  }
}

/*
 * Runs a batch of configuration and license checks and turns the results into an admin alert and a
 * warning flag. RunAll reads four license modules from the activation service and passes them to
 * private test methods, each of which returns true for pass. It chains most results with
 * short-circuiting &&, so a failing test skips the tests after it in that chain, and then calls
 * SendAlert and ShowWarning. Every test catches its own exceptions, logs them and reports a pass,
 * so an error alone never raises an alert. The property service holds the shared state: the
 * license expiration send stamp is read and written here, and the admin warning flag is
 * overwritten on every run.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.ActivationKey.Modules;
using Mimerex.Service.Providers.Interfaces;
using Mimerex.Service.Repository.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Services;

public class CheckSettingsService : ServiceBase, Interfaces.ICheckSettingsService
{
    private readonly ICheckSettingsRepository checkSettingsRepository;
    private readonly IPropertyService propertyService;
    private readonly IDateTimeProvider dateTimeProvider;
    private readonly IActivationKeyService activationService;
    /// <summary>
    /// This is the API.Common check settings service, not the interface this class implements; it
    /// sends the alert and supplies the computer and other object counts for the Asset Management
    /// test.
    /// </summary>
    private readonly API.Common.Service.Interfaces.ICheckSettingsService checkSettingsService;
    private readonly IEmailSubscriptionsService emailSubscriptionsService;

    public CheckSettingsService(ILogger<CheckSettingsService> logger, ICheckSettingsRepository checkSettingsRepository, IPropertyService propertyService, IDateTimeProvider dateTimeProvider, IActivationKeyService activationService, API.Common.Service.Interfaces.ICheckSettingsService checkSettingsService, IEmailSubscriptionsService emailSubscriptionsService)
        : base(logger)
    {
        this.checkSettingsRepository = checkSettingsRepository;
        this.propertyService = propertyService;
        this.dateTimeProvider = dateTimeProvider;
        this.activationService = activationService;
        this.checkSettingsService = checkSettingsService;
        this.emailSubscriptionsService = emailSubscriptionsService;
    }

    public async Task RunAll(CancellationToken cancellationToken)
    {
        // Each module is looked up by a numeric identifier and cast directly. A missing module
        // comes back as null and means the product is not licensed, which every test treats as a
        // pass. A module of another type would throw InvalidCastException here, outside any try
        // block.
        AssetLicense? amLic = (AssetLicense?)activationService.GetModule(1253);
        ServiceDeskLicense? sdLic = (ServiceDeskLicense?)activationService.GetModule(1443);
        ServiceDeskCombinedLicense? sdCombinedLic = (ServiceDeskCombinedLicense?)activationService.GetModule(428);
        SWLibLicense? swLibLic = (SWLibLicense?)activationService.GetModule(165);

        // If product update subscriptions are turned off, just show warning
        var swlibEmailSettings = await RunTestEmailSubscriptionSettingsAsync(EmailSubscriptionsType.ProductUpdates);
        // The product update subscriber result does not take part in the alert chain. It only
        // decides whether the admin warning is shown.
        var justWarning = !swlibEmailSettings;

        // A license that expires within 30 days makes this false. The && chain below then skips
        // every Service Desk test and the service and technical subscription test, and alertNeeded
        // becomes true.
        var validLic = await RunTestLicenseExpirationSettingsAsync(amLic, sdLic, sdCombinedLic, swLibLic);

        // Service Desk settings test
        var populatedLastRelease = validLic && await RunTestSDUsersLicenseExceededSettingsAsync(sdLic, sdCombinedLic);
        populatedLastRelease = populatedLastRelease && await RunTestSDSolversLicenseExceededSettingsAsync(sdLic, sdCombinedLic);
        populatedLastRelease = populatedLastRelease && await RunTestSectionCoverageSettingsAsync(sdLic, sdCombinedLic, cancellationToken);
        populatedLastRelease = populatedLastRelease && await RunTestSectionLoadingMessagesSettingsAsync(sdLic, sdCombinedLic, cancellationToken);
        populatedLastRelease = populatedLastRelease && await RunTestEmailSubscriptionSettingsAsync(EmailSubscriptionsType.ServiceAndTechnical);

        // Asset Management settings test
        var alertNeeded = !populatedLastRelease || !RunTestAMLicenseExceededSettings(amLic) || string.IsNullOrEmpty(propertyService.RestApiUrl);
        if (alertNeeded)
        {
            SendAlert();
        }

        // When everything passes and there are product update subscribers, this writes false. A
        // warning left over from an earlier run is cleared this way.
        ShowWarning(justWarning || alertNeeded);
    }

    /// <summary>
    /// Failures are logged rather than rethrown, so RunAll still reaches ShowWarning when sending
    /// the alert fails.
    /// </summary>
    private void SendAlert()
    {
        try
        {
            logger.LogInformation("Sending check settings alert.");
            checkSettingsService.SendAlert();
        }
        catch (Exception e)
        {
            logger.LogError(e, "Error during checking settings – sending alert.");
        }
    }

    private void ShowWarning(bool show)
    {
        try
        {
            propertyService.WebApp_ShowWarningForAdmins = show;
        }
        catch (Exception e)
        {
            logger.LogError(e, "Error during checking settings – showing warning.");
        }
    }

    /// <summary>
    /// Passes when no Service Desk license is present, or when the repository reports zero
    /// requesters without a main solver. A count of 1 or more fails.
    /// </summary>
    private async Task<bool> RunTestSectionCoverageSettingsAsync(ServiceDeskLicense? sdLic, ServiceDeskCombinedLicense? sdCombinedLic, CancellationToken cancellationToken)
    {
        if (sdLic == null && sdCombinedLic == null)
        {
            return true;
        }

        try
        {
            var count = await checkSettingsRepository.GetRequestersWithoutMainSolverCountAsync(cancellationToken);
            return count < 1;
        }
        catch (Exception e)
        {
            logger.LogError(e, "Error during testing service coverage.");
            return true;
        }
    }

    /// <summary>
    /// Same pattern as the coverage test: a count of 0 passes and 1 or more fails. A query error is
    /// logged and treated as a pass.
    /// </summary>
    private async Task<bool> RunTestSectionLoadingMessagesSettingsAsync(ServiceDeskLicense? sdLic, ServiceDeskCombinedLicense? sdCombinedLic, CancellationToken cancellationToken)
    {
        if (sdLic == null && sdCombinedLic == null)
        {
            return true;
        }

        try
        {
            var count = await checkSettingsRepository.GetSectionsEwsExchangeOnlineCountAsync(cancellationToken);
            return count < 1;
        }
        catch (Exception e)
        {
            logger.LogError(e, "Error during testing service loading messages with active EWS connection to Exchange Online.");
            return true;
        }
    }

    /// <summary>
    /// Passes only when the requested category has at least one subscriber. A null subscriber list
    /// gives false through ?? and any other category returns true. Only the two handled categories
    /// are read from the result.
    /// </summary>
    private async Task<bool> RunTestEmailSubscriptionSettingsAsync(EmailSubscriptionsType category)
    {
        try
        {
            var subscribers = await emailSubscriptionsService.GetSubscribersAsync(category);
            switch (category)
            {
                case EmailSubscriptionsType.ServiceAndTechnical:
                    return subscribers.ServiceAndTechnical.Subscribers?.Any() ?? false;
                case EmailSubscriptionsType.ProductUpdates:
                    return subscribers.ProductUpdates.Subscribers?.Any() ?? false;
            }
            return true;
        }
        catch (Exception e)
        {
            logger.LogError(e, "Error during testing email subscription settings.");
            return true;
        }
    }

    /// <summary>
    /// Compares current computer and other object counts against the Asset Management license
    /// limits. Equal counts pass. For example, 500 computers against a limit of 500 passes and 501
    /// fails before the other object count is read.
    /// </summary>
    private bool RunTestAMLicenseExceededSettings(AssetLicense? amLic)
    {
        try
        {
            if (amLic != null)
            {
                int computersCount = checkSettingsService.GetComputersCount();
                int amComputersCount = amLic.GetComputerCount();
                if (computersCount > amComputersCount)
                {
                    return false;
                }

                int otherObjectsCount = checkSettingsService.GetOtherObjectsCount();
                int amOtherObjectsCount = amLic.GetOtherObjectCount();
                return otherObjectsCount <= amOtherObjectsCount;
            }
        }
        catch (Exception e)
        {
            logger.LogError(e, "Error during testing Asset Management license.");
        }

        return true;
    }

    private Task<bool> RunTestSDUsersLicenseExceededSettingsAsync(ServiceDeskLicense? sdLic, ServiceDeskCombinedLicense? sdCombinedLic)
    {
        return Task.Run(() => RunTestSDUsersLicenseExceededSettings(sdLic, sdCombinedLic));
    }

    /// <summary>
    /// Takes the user limit from the Service Desk license object count when its activation type is
    /// Solver or Combined. Otherwise it uses the combined license user count. If sdLic has any
    /// other type and there is no combined license, the limit stays 0, so 3 users gives 3 &lt;= 0
    /// and fails. With no license at all, both values stay 0 and the test passes.
    /// </summary>
    private bool RunTestSDUsersLicenseExceededSettings(ServiceDeskLicense? sdLic, ServiceDeskCombinedLicense? sdCombinedLic)
    {
        try
        {
            var sdUsersLimit = 0;
            var sdUsersNow = 0;

            if (sdLic != null && (sdLic.GetActivationType() == ServiceDeskLicense.SDActivationTypes.SDActivationTypeSolver || sdLic.GetActivationType() == ServiceDeskLicense.SDActivationTypes.SDActivationTypeCombined))
            {
                sdUsersLimit = sdLic.GetObjectCount();
            }
            else if (sdCombinedLic != null)
            {
                sdUsersLimit = sdCombinedLic.GetUserCount();
            }

            if (sdLic != null || sdCombinedLic != null)
            {
                sdUsersNow = propertyService.ServiceDesk_UserCount;
            }

            return sdUsersNow <= sdUsersLimit;
        }
        catch (Exception e)
        {
            logger.LogError(e, "Error during testing Service Desk users license.");
        }

        return true;
    }

    private Task<bool> RunTestSDSolversLicenseExceededSettingsAsync(ServiceDeskLicense? sdLic, ServiceDeskCombinedLicense? sdCombinedLic)
    {
        return Task.Run(() => RunTestSDSolversLicenseExceededSettings(sdLic, sdCombinedLic));
    }

    /// <summary>
    /// Mirrors the users test, but sdLic supplies the solver limit only for the Requester and
    /// CombinedRequester activation types. Otherwise the combined license solver count is used. The
    /// current value is ServiceDesk_SolverCount.
    /// </summary>
    private bool RunTestSDSolversLicenseExceededSettings(ServiceDeskLicense? sdLic, ServiceDeskCombinedLicense? sdCombinedLic)
    {
        try
        {
            var sdSolversLimit = 0;
            var sdSolversNow = 0;

            if (sdLic != null && (sdLic.GetActivationType() == ServiceDeskLicense.SDActivationTypes.SDActivationTypeRequester || sdLic.GetActivationType() == ServiceDeskLicense.SDActivationTypes.SDActivationTypeCombinedRequester))
            {
                sdSolversLimit = sdLic.GetObjectCount();
            }
            else if (sdCombinedLic != null)
            {
                sdSolversLimit = sdCombinedLic.GetSolverCount();
            }

            if (sdLic != null || sdCombinedLic != null)
            {
                sdSolversNow = propertyService.ServiceDesk_SolverCount;
            }

            return sdSolversNow <= sdSolversLimit;
        }
        catch (Exception e)
        {
            logger.LogError(e, "Error during testing Service Desk solvers license.");
        }
        return true;
    }

    private Task<bool> RunTestLicenseExpirationSettingsAsync(AssetLicense? amLic, ServiceDeskLicense? sdLic, ServiceDeskCombinedLicense? sdCombinedLic, SWLibLicense? swLibLic)
    {
        return Task.Run(() => RunTestLicenseExpirationSettings(amLic, sdLic, sdCombinedLic, swLibLic));
    }

    /// <summary>
    /// &amp;&amp; stops at the first license that fails. Because all four licenses share one send
    /// stamp, only that license can update the stamp on this run.
    /// </summary>
    private bool RunTestLicenseExpirationSettings(AssetLicense? amLic, ServiceDeskLicense? sdLic, ServiceDeskCombinedLicense? sdCombinedLic, SWLibLicense? swLibLic)
    {
        try
        {
            return CheckValid(amLic) && CheckValid(sdLic) && CheckValid(sdCombinedLic) && CheckValid(swLibLic);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Error during testing license expiration.");
        }

        return true;
    }

    /// <summary>
    /// sinceNow is the number of days from today's date until expiration. sinceLastSend is the
    /// number of days since the stored stamp; a null stamp or the provider's MinValue counts as
    /// never sent. Only an expiration in (0, 30] days fails, so a null date, a date more than 30
    /// days away, or one on or before today passes. The stamp is refreshed on each run inside 7
    /// days, and otherwise only when more than 30 days have passed. For example, expiry in 10 days
    /// with the last send 31 days ago stamps today and returns false; with the last send 5 days ago
    /// it returns false without stamping.
    /// </summary>
    private bool CheckValid(LicenseModule? lic)
    {
        if (lic == null)
        {
            return true;
        }

        DateTime? lastSend = propertyService.LicenceExpirationLastSend;
        var sinceLastSend = lastSend != null && lastSend != dateTimeProvider.MinValue ? (dateTimeProvider.Now.Date - lastSend.Value).TotalDays : double.MaxValue;

        var expirationDate = lic.GetExpirationDate();
        double sinceNow = expirationDate != null ? (expirationDate.Value - dateTimeProvider.Now.Date).TotalDays : double.MaxValue;

        if (sinceNow <= 30 && sinceNow > 0)
        {
            if (sinceNow <= 7 || sinceLastSend > 30)
            {
                propertyService.LicenceExpirationLastSend = dateTimeProvider.Now.Date;
            }

            return false;
        }

        return true;
    }
}

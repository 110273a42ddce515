/*
 * Builds the administrator's settings health report and the license overview from the modules
 * activated in the activation key. RunAllChecksAsync finds the Service Desk, combined Service
 * Desk, Asset Management and software library modules once and passes them to private check
 * methods. Each check returns one entry with a severity, a consequence text and an HTML
 * remediation text. Checks read stored counts and dates from the property repository, query the
 * check-settings repository or ask the email subscription service. GetModuleStatuses and
 * GetLicenseDetail compare the same counts to set per-module violation flags for the license
 * pages.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using static Mimerex.Global.ModuleInfo;
using Mimerex.WebApp.Models.CheckSettings;
using Mimerex.WebApp.Models.License;
using Mimerex.WebApp.Repository.CheckSettings.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.ActivationKey.Modules;
using Mimerex.WebApp.Models.Settings;

namespace Mimerex.WebApp.Service.Common
{
    public class CheckSettingsService : Interfaces.ICheckSettingsService
    {
        /// <summary>
        /// Supplies the subscriber lists behind the two email subscription checks.
        /// </summary>
        private readonly IEmailSubscriptionsService emailSubscriptionsService;
        /// <summary>
        /// Supplies the section coverage and section loading message tables; those queries run only
        /// when a Service Desk license is active.
        /// </summary>
        private readonly ICheckSettingsRepository checkSettingsRepository;
        /// <summary>
        /// Holds persisted values read or written here: stored Service Desk user and solver counts,
        /// the last license change request time, the web app URL and the admin warning flag.
        /// </summary>
        private readonly IPropertyRepository propertyRepository;
        /// <summary>
        /// Used only to recount solvers and requesters when a user or solver limit check fails.
        /// </summary>
        private readonly Mimerex.API.SD.Service.Interfaces.ISectionService sectionService;
        /// <summary>
        /// Module ids counted as products. GetLicenseDetail puts statuses whose module number is in
        /// this array into Products and all others into AddonModules.
        /// </summary>
        private static readonly ModuleId[] ProductIds;

        public CheckSettingsService(IEmailSubscriptionsService emailSubscriptionsService, ICheckSettingsRepository checkSettingsRepository, IPropertyRepository propertyRepository, Mimerex.API.SD.Service.Interfaces.ISectionService sectionService)
        {
            this.emailSubscriptionsService = emailSubscriptionsService;
            this.checkSettingsRepository = checkSettingsRepository;
            this.propertyRepository = propertyRepository;
            this.sectionService = sectionService;
        }

        /// <summary>
        /// Runs every check in a fixed order and returns them in that order. Each check method
        /// returns an entry even when nothing is wrong, so the result always has the same number of
        /// entries.
        /// </summary>
        public async Task<CheckSettingsModel> RunAllChecksAsync(CancellationToken cancellationToken = default)
        {
            CheckSettingsModel result = new CheckSettingsModel();
            // Each lookup below uses SingleOrDefault, which throws if two activated modules share
            // a number. The as cast yields null when the module is missing or has another type,
            // and each check treats null as "not licensed".
            List<LicenseModule> licenceModules = Mimerex.WebApp.Infrastructure.ActivationHelper.Key.GetAllActivatedModules();
            ServiceDeskLicense sdLic = licenceModules.SingleOrDefault(x => x.GetModuleNo() == (int)ModuleId.ServiceDesk) as ServiceDeskLicense;
            ServiceDeskCombinedLicense sdLicComb = licenceModules.SingleOrDefault(x => x.GetModuleNo() == (int)ModuleId.ServiceDeskCombined) as ServiceDeskCombinedLicense;
            AssetLicense amLic = licenceModules.SingleOrDefault(x => x.GetModuleNo() == (int)ModuleId.AM) as AssetLicense; 
            SWLibLicense swLibLic = licenceModules.SingleOrDefault(x => x.GetModuleNo() == (int)ModuleId.Swlib) as SWLibLicense;

            // The user and solver results are kept in variables because their severities decide
            // the recount below.
            CheckLicenceUsersSettings checkSdUsers = CheckSdUsers(sdLic, sdLicComb);
            result.Checks.Add(checkSdUsers);
            CheckLicenceUsersSettings checkSdSolvers = CheckSdSolvers(sdLic, sdLicComb);
            result.Checks.Add(checkSdSolvers);

            // If a user or solver limit is exceeded, the solver and requester counts are recalculated.
            if (checkSdUsers.Type == CheckSettingsType.Error || checkSdSolvers.Type == CheckSettingsType.Error)
            {
                // The recount runs after both checks have read the stored counts, so this report
                // still shows the counts from before the recount.
                sectionService.RecountSolversAndRequesters();
            }

            result.Checks.Add(await CheckSectionCoverageAsync(sdLic, sdLicComb, cancellationToken));
            result.Checks.Add(CheckAmLicence(amLic));
            result.Checks.Add(CheckLicenceExpiration(sdLic, sdLicComb, amLic, swLibLic));
            result.Checks.Add(CheckRestApiUrl());
            result.Checks.Add(await CheckSectionLoadingMessagesAsync(sdLic, sdLicComb, cancellationToken));
            result.Checks.Add(await CheckEmailSubscriptionsTechnicalNotificationsAsync(cancellationToken));
            result.Checks.Add(await CheckEmailSubscriptionsProductUpdateAsync(cancellationToken));

            // Persists whether the report has any invalid check, so the admin warning flag is
            // refreshed on every full run.
            propertyRepository.WebApp_ShowWarningForAdmins.Value = result.ReturnInvalidChecks().Count != 0;

            return result;
        }

        public Task<string> GetOrganizationNameAsync(CancellationToken cancellationToken)
        {
            var activationKey = Mimerex.WebApp.Infrastructure.ActivationHelper.Key;

            if (!activationKey.isSaasKey())
            {
                return Task.FromResult(activationKey.Organization);
            }

            string organization;

            if (Uri.TryCreate(propertyRepository.WebAppUrl.Value, UriKind.Absolute, out var uri))
                organization = uri.Host;
            else
                organization = propertyRepository.WebAppUrl.Value;

            return Task.FromResult(organization);
        }

        /// <summary>
        /// Returns one status per activated module, in the key's module order. The Service Desk
        /// limits are evaluated once, and the results are copied onto both Service Desk module
        /// kinds.
        /// </summary>
        public List<LicenseModuleStatus> GetModuleStatuses()
        {
            bool sdUsersError = false;
            bool sdSolversError = false;

            var allModules = Mimerex.WebApp.Infrastructure.ActivationHelper.Key.GetAllActivatedModules();

            var sdLic = allModules.SingleOrDefault(x => x.GetModuleNo() == (int)ModuleId.ServiceDesk) as ServiceDeskLicense;
            var sdLicComb = allModules.SingleOrDefault(x => x.GetModuleNo() == (int)ModuleId.ServiceDeskCombined) as ServiceDeskCombinedLicense;

            // Stored counts are read only when some Service Desk license exists. Otherwise they
            // are 0, which can never exceed a limit.
            int sdUserCount = (sdLic != null || sdLicComb != null) ? propertyRepository.ServiceDesk_UserCount.Value : 0;
            int sdSolverCount = (sdLic != null || sdLicComb != null) ? propertyRepository.ServiceDesk_SolverCount.Value : 0;

            // The user limit comes from the plain Service Desk license only when its activation
            // type is Requesters or RequestersSubscription. Otherwise it comes from the combined
            // license's user count, or 0. For example, a Solvers-type license with no combined
            // license gives a user limit of 0, so any stored user count above 0 sets the user
            // violation.
            int sdLicUserCount = (sdLic != null && (sdLic.GetActivationType() == ServiceDeskLicense.SDActivationTypes.Requesters || sdLic.GetActivationType() == ServiceDeskLicense.SDActivationTypes.RequestersSubscription)) ? sdLic.GetObjectCount() : sdLicComb?.GetUserCount() ?? 0;
            // Same rule as the user limit, using the Solvers activation types and the combined
            // license's solver count.
            int sdLicSolverCount = (sdLic != null && (sdLic.GetActivationType() == ServiceDeskLicense.SDActivationTypes.Solvers || sdLic.GetActivationType() == ServiceDeskLicense.SDActivationTypes.SolversSubscription)) ? sdLic.GetObjectCount() : sdLicComb?.GetSolverCount() ?? 0;

            sdUsersError = sdUserCount > sdLicUserCount;
            sdSolversError = sdSolverCount > sdLicSolverCount;

            return allModules.Select(m =>
            {
                var id = (ModuleId)m.GetModuleNo();

                // Only Service Desk entries carry the user and solver violations. Every other
                // module gets false for both.
                bool hasSdViolation = id == ModuleId.ServiceDesk || id == ModuleId.ServiceDeskCombined;
                bool hasAmComputersViolation = false;
                bool hasAmOtherObjectsViolation = false;

                // The computer and other-object limits are checked only on the Asset Management
                // entry, and the database counts are fetched inside this branch.
                if (id == ModuleId.AM)
                {
                    var amLic = (AssetLicense)m;
                    hasAmComputersViolation = Mimerex.WebApp.Infrastructure.ActivationHelper.GetAmDbComputerCount() > amLic.GetComputerCount();
                    hasAmOtherObjectsViolation = Mimerex.WebApp.Infrastructure.ActivationHelper.GetAmDbOtherObjectCount() > amLic.GetOtherObjectCount();
                }

                // A module counts as expired only when it is time limited and its expiration date
                // is before today. A module that expires today is not yet flagged here.
                return new LicenseModuleStatus
                {
                    Module = m,
                    HasExpirationViolation = m.GetTimeLimited() && m.GetExpirationDate() < DateTime.Today,
                    HasSdUsersViolation = hasSdViolation && sdUsersError,
                    HasSdSolversViolation = hasSdViolation && sdSolversError,
                    HasAmComputersViolation = hasAmComputersViolation,
                    HasAmOtherObjectsViolation = hasAmOtherObjectsViolation
                };
            }).ToList();
        }

        /// <summary>
        /// Combines key data with the module statuses for the license page. Modules is read from
        /// the key again, while AllModuleStatuses, Products and AddonModules come from the computed
        /// statuses. Products and AddonModules are each sorted by official module name.
        /// </summary>
        public LicenseDetailModel GetLicenseDetail()
        {
            var activationKey = Mimerex.WebApp.Infrastructure.ActivationHelper.Key;
            var allModules = GetModuleStatuses();

            return new LicenseDetailModel
            {
                Organization = activationKey.Organization,
                isSaasKey = activationKey.isSaasKey(),
                Modules = activationKey.GetAllActivatedModules(),
                RequestSent = propertyRepository.LicenseChange_Sent.Value,
                AllModuleStatuses = allModules,
                HasViolation = allModules.Any(m => m.HasViolation),
                Products = allModules
                    .Where(m => ProductIds.Contains((ModuleId)m.Module.GetModuleNo()))
                    .OrderBy(m => GetOfficialName((ModuleId)m.Module.GetModuleNo()))
                    .ToList(),
                AddonModules = allModules
                    .Where(m => !ProductIds.Contains((ModuleId)m.Module.GetModuleNo()))
                    .OrderBy(m => GetOfficialName((ModuleId)m.Module.GetModuleNo()))
                    .ToList(),
                ChangeRequestSent = (propertyRepository.LicenseChange_Sent.Value.HasValue && propertyRepository.LicenseChange_Sent.Value.Value >= DateTime.Now.AddDays(-14))
            };
        }

        /// <summary>
        /// Compares the stored Service Desk user count with the licensed user limit and marks the
        /// entry as an error when the limit is exceeded. With no Service Desk license, the entry
        /// keeps only its type, name and module id.
        /// </summary>
        private CheckLicenceUsersSettings CheckSdUsers(ServiceDeskLicense sdLic, ServiceDeskCombinedLicense sdLicComb)
        {
            var result = new CheckLicenceUsersSettings
            {
                CheckType = CheckSettingsCheckType.SdUsers,
                Name = Resources.Localization.SDUserLicenceExceeded,
                ModuleId = ModuleId.ServiceDesk
            };

            if (sdLic == null && sdLicComb == null)
            {
                return result;
            }

            int dbCount = propertyRepository.ServiceDesk_UserCount.Value;

            // Same limit rule as in GetModuleStatuses: a Requesters-type plain license gives its
            // object count; otherwise the combined license's user count, or 0.
            var licCount = (sdLic != null && (sdLic.GetActivationType() == ServiceDeskLicense.SDActivationTypes.Requesters || sdLic.GetActivationType() == ServiceDeskLicense.SDActivationTypes.RequestersSubscription)) ? sdLic.GetObjectCount() : sdLicComb?.GetUserCount() ?? 0;

            if (dbCount > licCount)
            {
                result.Type = CheckSettingsType.Error;
                // The remediation text shows a link to the license change page, unless a change
                // request was sent in the last 14 days, in which case it shows the already-sent
                // text. Either way, it adds a pointer to the license overview page.
                result.Retrieval =
                    (LicenseChangeRequestSent()
                        ? Resources.Localization.RequestLicenseChange_AlreadySent
                        : string.Format(Resources.Localization.ChangeUsersRights, "<a href='" + UrlHelper.Content("~/License/LicenseChange") + "'>" + Resources.Localization.RequestLicenseChange_LinkLabel + "</a>")) +
                    "<br />" +
                    string.Format(Resources.Localization.RequestLicenseChange_CommonInfo, UrlHelper.Content("~/License/Index")) + "<br/>";
                // The consequence text is filled with the stored count, the limit and the time of
                // the last count update. For example, 120 stored users against a limit of 100 are
                // reported as 120 and 100.
                result.Consequence = string.Format(Resources.Localization.NumberOfUsers, dbCount, licCount, string.Format(Resources.Localization.LastEvaluation, ActivationHelper.GetSdDbUserCountLastUpdate()), ", " + Resources.Localization.UpdateInProgress);
            }

            return result;
        }

        /// <summary>
        /// Mirrors CheckSdUsers for solvers: it uses the stored solver count, the Solvers
        /// activation types and the combined license's solver count.
        /// </summary>
        private CheckLicenceUsersSettings CheckSdSolvers(ServiceDeskLicense sdLic, ServiceDeskCombinedLicense sdLicComb)
        {
            var result = new CheckLicenceUsersSettings
            {
                CheckType = CheckSettingsCheckType.SdSolvers,
                Name = Resources.Localization.SDSolverLicenceExceeded,
                ModuleId = ModuleId.ServiceDesk
            };

            if (sdLic == null && sdLicComb == null)
            {
                return result;
            }

            int dbCount = propertyRepository.ServiceDesk_SolverCount.Value;

            var licCount = (sdLic != null && (sdLic.GetActivationType() == ServiceDeskLicense.SDActivationTypes.Solvers || sdLic.GetActivationType() == ServiceDeskLicense.SDActivationTypes.SolversSubscription)) ? sdLic.GetObjectCount() : sdLicComb?.GetSolverCount() ?? 0;

            if (dbCount > licCount)
            {
                result.Type = CheckSettingsType.Error;
                result.Retrieval =
                    (LicenseChangeRequestSent()
                        ? Resources.Localization.RequestLicenseChange_AlreadySent
                        : string.Format(Resources.Localization.ChangeUsersRights, "<a href='" + UrlHelper.Content("~/License/LicenseChange") + "'>" + Resources.Localization.RequestLicenseChange_LinkLabel + "</a>")) +
                    "<br />" +
                    string.Format(Resources.Localization.RequestLicenseChange_CommonInfo, UrlHelper.Content("~/License/Index")) + "<br/>";
                // The last-evaluation time comes from the same user-count update timestamp that
                // the user check uses.
                result.Consequence = string.Format(Resources.Localization.NumberOfSolvers, dbCount, licCount, string.Format(Resources.Localization.LastEvaluation, ActivationHelper.GetSdDbUserCountLastUpdate()), ", " + Resources.Localization.UpdateInProgress);
            }

            return result;
        }

        /// <summary>
        /// Name, consequence and remediation are set up front. Only the severity and table change,
        /// and only when the repository returns at least one coverage row, in which case the check
        /// becomes a warning.
        /// </summary>
        private async Task<CheckSectionCoverageSettings> CheckSectionCoverageAsync(ServiceDeskLicense sdLic, ServiceDeskCombinedLicense sdLicComb, CancellationToken cancellationToken)
        {
            var item = new CheckSectionCoverageSettings
            {
                CheckType = CheckSettingsCheckType.SectionCoverage,
                Name = Resources.Localization.SettingsCoverageWarning,
                Consequence = Resources.Localization.SettingsCoverageConsequence,
                Retrieval = Resources.Localization.SettingsCoverageRetrieval
            };

            if (sdLic == null && sdLicComb == null)
            {
                return item;
            }

            // The repository is queried only when a Service Desk license is active.
            var table = await checkSettingsRepository.GetSectionCoverageAsync(cancellationToken);
            if (table.Count > 0)
            {
                item.Type = CheckSettingsType.Warning;
                item.Table = table;
            }

            return item;
        }

        /// <summary>
        /// Reports at most one Asset Management violation. Computers are checked first, and other
        /// objects only when computers are within the limit. With no AM license, or no violation,
        /// the entry keeps only its type and module id, with no name.
        /// </summary>
        private CheckLicenceUsersSettings CheckAmLicence(AssetLicense amLic)
        {
            var result = new CheckLicenceUsersSettings
            {
                CheckType = CheckSettingsCheckType.AmLicence,
                ModuleId = ModuleId.AM
            };

            if (amLic == null)
            {
                return result;
            }

            int countInDatabase = Mimerex.WebApp.Infrastructure.ActivationHelper.GetAmDbComputerCount();
            int countInLicence = amLic.GetComputerCount();

            if (countInDatabase > countInLicence)
            {
                // The early return keeps the computer message from being overwritten by the
                // other-objects message.
                SetAmExceededMessage(
                    result,
                    Resources.Localization.AMLicenceComputersExceeded,
                    Resources.Localization.NumberOfComputers,
                    LicenseChangeRequestSent()
                        ? Resources.Localization.RequestLicenseChange_AlreadySent
                        : string.Format(Resources.Localization.RemoveExceededComputers,
                            "<a href='" + UrlHelper.Content("~/License/LicenseChange") + "'>" + Resources.Localization.RequestLicenseChange_LinkLabel + "</a>"),
                    countInDatabase,
                    countInLicence);

                return result;
            }

            // If there are no exceeded objects connected to computers, check exceeded other objects.
            countInDatabase = Mimerex.WebApp.Infrastructure.ActivationHelper.GetAmDbOtherObjectCount();
            countInLicence = amLic.GetOtherObjectCount();

            if (countInDatabase > countInLicence)
            {
                SetAmExceededMessage(
                    result,
                    Resources.Localization.AMLicenceOtherObjectsExceeded,
                    Resources.Localization.NumberOfOtherObjectsExceeded,
                    LicenseChangeRequestSent()
                        ? Resources.Localization.RequestLicenseChange_AlreadySent
                        : string.Format(Resources.Localization.RemoveExceededObjects,
                            "<a href='" + UrlHelper.Content("~/License/LicenseChange") + "'>" + Resources.Localization.RequestLicenseChange_LinkLabel + "</a>"),
                    countInDatabase,
                    countInLicence);
            }


            return result;
        }

        /// <summary>
        /// Turns the entry into an error. The cause format gets the actual count and then the
        /// licensed count, for example 55 computers against 50. The remediation joins the action
        /// text, the license overview pointer and a help link for exceeded AM licenses.
        /// </summary>
        private static void SetAmExceededMessage(CheckSettingsItem item, string name, string cause, string action, int actualCount, int licenceCount)
        {
            item.Name = name;
            item.Type = CheckSettingsType.Error;
            item.Consequence = string.Format(cause, actualCount, licenceCount);
            item.Retrieval = action + "<br />" + string.Format(Resources.Localization.RequestLicenseChange_CommonInfo, UrlHelper.Content("~/License/Index")) + "<br/>"
                + string.Format(Resources.Localization.MoreInformationOn, $"<a href='{Help.GetUrl("admin-guide/objects/exceeded-license")}'>{Resources.Localization.ExceededLicenceAM}</a>");
        }

        /// <summary>
        /// True when a license change request was recorded within the last 14 days. For example, a
        /// request sent 10 days ago gives true, and one sent 15 days ago gives false.
        /// </summary>
        private bool LicenseChangeRequestSent()
        {
            return propertyRepository.LicenseChange_Sent.Value.HasValue && propertyRepository.LicenseChange_Sent.Value >= DateTime.Now.AddDays(-14);
        }

        /// <summary>
        /// Expired modules take priority. The first expired one, checked in the order AM, Service
        /// Desk, combined Service Desk, software library, replaces the entry's texts, and the
        /// method returns at once. Without any expired module, every module expiring within 30 days
        /// adds a line to ProductsExpiration, and the name stays the generic expires-soon text.
        /// </summary>
        private CheckLicenceExpirationSettings CheckLicenceExpiration(ServiceDeskLicense sdLic, ServiceDeskCombinedLicense sdLicComb, AssetLicense amLic, SWLibLicense swLibLic)
        {
            CheckLicenceExpirationSettings item = new CheckLicenceExpirationSettings
            {
                CheckType = CheckSettingsCheckType.LicenceExpiration,
                Name = Resources.Localization.LicenceWillExpireSoon
            };

            if (IsExpired(amLic)) { ReportExpired(item, amLic); return item; }
            if (IsExpired(sdLic)) { ReportExpired(item, sdLic); return item; }
            if (IsExpired(sdLicComb)) { ReportExpired(item, sdLicComb); return item; }
            if (IsExpired(swLibLic)) { ReportExpired(item, swLibLic); return item; }

            // The four approach checks are independent, so several modules can be listed together.
            // The single daysLeft variable is overwritten by each call.
            if (IsApproachingExpiration(amLic, out var daysLeft))
            {
                ReportApproachingExpiration(item, amLic, daysLeft);
            }

            if (IsApproachingExpiration(sdLic, out daysLeft))
            {
                ReportApproachingExpiration(item, sdLic, daysLeft);
            }

            if (IsApproachingExpiration(sdLicComb, out daysLeft))
            {
                ReportApproachingExpiration(item, sdLicComb, daysLeft);
            }

            if (IsApproachingExpiration(swLibLic, out daysLeft))
            {
                ReportApproachingExpiration(item, swLibLic, daysLeft);
            }

            return item;
        }

        /// <summary>
        /// Returns an entry with only its type set when the REST API URL is non-empty. Otherwise it
        /// becomes a warning whose remediation links to the web services settings page.
        /// </summary>
        private CheckSettingsItem CheckRestApiUrl()
        {
            CheckSettingsItem item = new CheckSettingsItem
            {
                CheckType = CheckSettingsCheckType.RestApiUrl
            };

            // The URL is read from a newly constructed settings model instead of the property
            // repository.
            SettingsWebServicesModel webService = new SettingsWebServicesModel();

            if (!string.IsNullOrEmpty(webService.RestApiUrl))
                return item;

            item.Type = CheckSettingsType.Warning;
            item.Name = Resources.Localization.SettingsRestApiUrlName;
            item.Consequence = Resources.Localization.SettingsRestApiUrlConsequence;
            item.Retrieval = string.Format(Resources.Localization.SettingsRestApiUrlRetrieval, "<i><a href='" + UrlHelper.DefaultAction("WebServices", "Settings") + "' target='_blank'>" + Resources.Localization.SettingsRestApiUrlWebServicesPath + "</a></i>");

            return item;
        }

        /// <summary>
        /// All texts are preset. The entry becomes an error, with the repository's rows attached,
        /// only when a Service Desk license is active and at least one loading message row exists.
        /// </summary>
        private async Task<CheckSectionLoadingMessagesSettings> CheckSectionLoadingMessagesAsync(ServiceDeskLicense sdLic, ServiceDeskCombinedLicense sdLicComb, CancellationToken cancellationToken)
        {
            CheckSectionLoadingMessagesSettings item = new CheckSectionLoadingMessagesSettings
            {
                CheckType = CheckSettingsCheckType.SectionLoadingMessages,
                Name = Resources.Localization.SettingsSectionLoadingMessagesName,
                Consequence = Resources.Localization.SettingsSectionLoadingMessagesConsequence,
                Retrieval = string.Format(Resources.Localization.SettingsSectionLoadingMessagesRetrieval, "<a href='" + UrlHelper.DefaultAction("Index", "Sections") + "' target='_blank'>" + Resources.Localization.Services + "</a>")
            };

            if (sdLic == null && sdLicComb == null)
            {
                return item;
            }

            var table = await checkSettingsRepository.GetSectionLoadingMessagesAsync(cancellationToken);
            if (table.Count > 0)
            {
                item.Type = CheckSettingsType.Error;
                item.Table = table;
            }

            return item;
        }

        /// <summary>
        /// The texts are always filled. Only the severity depends on the subscribers: no technical
        /// notification subscriber is an error, and at least one is Ok.
        /// </summary>
        private async Task<CheckSettingsItem> CheckEmailSubscriptionsTechnicalNotificationsAsync(CancellationToken cancellationToken)
        {
            var subscribers = await emailSubscriptionsService.GetSubscribersAsync(EmailSubscriptionsType.ServiceAndTechnical, cancellationToken);
            var hasSubscribers = subscribers.ServiceAndTechnical.Subscribers.Any();

            return new CheckSettingsItem
            {
                CheckType = CheckSettingsCheckType.EmailSubscriptionsTechnicalNotifications,
                Name = Resources.Localization.ServiceNotificationEmailNotSet,
                Type = hasSubscribers ? CheckSettingsType.Ok : CheckSettingsType.Error,
                Consequence = Resources.Localization.CriticalServiceNotificationsWillNotBeDelivered,
                Retrieval = string.Format(Resources.Localization.PleaseAddAtLeastOneTechnicalEmail, UrlHelper.Content("~/Settings/EmailSubscriptions"))
            };
        }

        /// <summary>
        /// Like the technical notification check, but a missing product update subscriber is only a
        /// warning.
        /// </summary>
        private async Task<CheckSettingsItem> CheckEmailSubscriptionsProductUpdateAsync(CancellationToken cancellationToken)
        {
            var subscribers = await emailSubscriptionsService.GetSubscribersAsync(EmailSubscriptionsType.ProductUpdates, cancellationToken);
            var hasSubscribers = subscribers.ProductUpdates.Subscribers.Any();

            return new CheckSettingsItem
            {
                CheckType = CheckSettingsCheckType.EmailSubscriptionsProductUpdate,
                Name = Resources.Localization.ProductUpdatesEmailNotSet,
                Type = hasSubscribers ? CheckSettingsType.Ok : CheckSettingsType.Warning,
                Consequence = Resources.Localization.YouWillNotRecieveFeatureUpdates,
                Retrieval = string.Format(Resources.Localization.PleaseAddAtLeastOneUpdateEmail, UrlHelper.Content("~/Settings/EmailSubscriptions"))
            };
        }

        /// <summary>
        /// A missing module is never expired. Otherwise zero or fewer days left counts as expired,
        /// so a module expiring today (0 days) is expired.
        /// </summary>
        private static bool IsExpired(LicenseModule lic)
            => lic != null && GetDaysLeft(lic) <= 0;

        /// <summary>
        /// True only for more than 0 and at most 30 days left. GetDaysLeft returns double.MaxValue
        /// for a null module or one without an expiration date, so those never qualify.
        /// </summary>
        private static bool IsApproachingExpiration(LicenseModule lic, out double daysLeft)
        {
            daysLeft = GetDaysLeft(lic);
            return lic != null && daysLeft > 0 && daysLeft <= 30;
        }

        /// <summary>
        /// Counts days from today's midnight to the expiration value. For example, an expiration at
        /// midnight five days from now gives 5.0; a time of day on the expiration date adds a
        /// fraction.
        /// </summary>
        private static double GetDaysLeft(LicenseModule lic)
        {
            if (lic == null) return double.MaxValue;

            var expiration = lic.GetExpirationDate();
            if (!expiration.HasValue) return double.MaxValue;

            return (expiration.Value - System.DateTime.Now.Date).TotalDays;
        }

        /// <summary>
        /// Overwrites the generic name with the product-specific expired text. The caller returns
        /// right after this, so no approaching-expiration lines are added.
        /// </summary>
        private static void ReportExpired(CheckLicenceExpirationSettings item, LicenseModule lic)
        {
            item.Type = CheckSettingsType.Error;
            item.Name = string.Format(Resources.Localization.ProductExpired, GetLicenceModuleName(lic));
            item.Retrieval = string.Format(Resources.Localization.CheckYourEmailForLicenceKey, UrlHelper.Content("~/License/EnterKey"));
            item.Consequence = Resources.Localization.AfterExpirationCannotUse;
        }

        /// <summary>
        /// The remediation is set only by the first module reported, so later modules do not repeat
        /// it.
        /// </summary>
        private static void ReportApproachingExpiration(CheckLicenceExpirationSettings item, LicenseModule lic, double daysLeft)
        {
            if (string.IsNullOrEmpty(item.Retrieval))
            {
                item.Retrieval = string.Format(Resources.Localization.CheckYourEmailForLicenceKey, UrlHelper.Content("~/License/EnterKey"));
            }

            item.ProductsExpiration.Add(string.Format(Resources.Localization.ModuleExpirationDaysLeft, GetLicenceModuleName(lic), daysLeft));

            item.Consequence = Resources.Localization.AfterExpirationWillCannotUse;

            // Severity only rises. Once any module has 7 or fewer days left, the entry stays an
            // error. For example, one module at 20 days gives a warning, and a second at 5 days
            // makes it an error.
            if (item.Type != CheckSettingsType.Error)
            {
                item.Type = daysLeft <= 7 ? CheckSettingsType.Error : CheckSettingsType.Warning;
            }
        }

        // Creates name for displaying, does not serve as a string constant.
        private static string GetLicenceModuleName(LicenseModule lic)
        {
            // Both Service Desk module kinds show the same product name. Any other module number
            // throws ArgumentException, so callers must pass only the four checked module kinds.
            switch (lic.GetModuleNo())
            {
                case (int)ModuleId.AM:
                    return Resources.Localization.MIMEREX + " " + Resources.Localization.AssetManagement;

                case (int)ModuleId.ServiceDesk:
                case (int)ModuleId.ServiceDeskCombined:
                    return Resources.Localization.MIMEREX + " " + Resources.Localization.ServiceDesk;

                case (int)ModuleId.Swlib:
                    return Resources.Localization.MIMEREX + " " + Resources.Localization.SwLib2;

                default:
                    throw new ArgumentException(Resources.Localization.UnknownLicense);
            }
        }
    }
}

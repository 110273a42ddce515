/*
 * Builds, shows and saves the state of an admin initial-setup wizard made of sections.
 * LoadAllAsync walks every InitialSetupSection value and has LoadAsync dispatch to a builder for
 * that section, which reads properties, the repository and the Entra service. Each section's
 * status is kept in a JSON map in the InitialSetup_Status property. UpdateSectionStatus writes
 * that same property, and some builders call it while they load, so reads and writes of it
 * interleave within one LoadAllAsync run. The save methods apply a section's choices, and
 * IsConsentGrantedForFeatureAsync checks Entra consent against the fixed permission table built in
 * the constructor.
 */
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Service.SD.Interfaces;
using Mimerex.WebApp.Shared.Enums;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Mvc.Rendering;
using Mimerex.WebApp.Resources;
using System.Globalization;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models.Admin.InitialSetup;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Mimerex.API.Common;
using static Mimerex.WebApp.Infrastructure.ActivationHelper;
using Mimerex.WebApp.Models.Admin.Entra;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.API.Utils;
using static Mimerex.WebApp.Service.Common.Interfaces.IAuthenticationService;
using Mimerex.API.Internal;
using Mimerex.API.Context;
using static Mimerex.WebApp.Infrastructure.PersonPrincipal;

namespace Mimerex.WebApp.Service.Common
{
    public class InitialSetupService : IInitialSetupService
    {
        private class InitialSetupStatusPayload
        {
            public Dictionary<string, InitialSetupStatus> Sections { get; set; } = new();
            public void Set(InitialSetupSection section, InitialSetupStatus status) => Sections[section.ToString()] = status;
            public InitialSetupStatus Get(InitialSetupSection section) => Sections.TryGetValue(section.ToString(), out var result) ? result : InitialSetupStatus.Todo;
        }

        /// <summary>
        /// Describes the consent needed for one feature. Feature selects whose assigned application
        /// role ids are read. Consent counts as granted only when exactly RequiredPermissionCount
        /// of those ids appear in PermissionKeys.
        /// </summary>
        protected record ApplicationPermissionsDefinition(
            IWebServiceAuthenticationProvider.ApplicationType Feature,
            int RequiredPermissionCount,
            IEnumerable<string> PermissionKeys);

        private readonly IInitialSetupRepository initialSetupRepository;
        private readonly ILocaleService localeService;
        private readonly IPropertyRepository propertyRepository;
        private readonly ISectionService sectionService;
        private readonly API.SD.Service.Interfaces.ISectionService sectionApiService;
        private readonly ICurrentPersonService currentPersonService;
        private readonly IRoleService roleService;
        private readonly IDatabaseService databaseService;
        private readonly IEntraService entraService;
        /// <summary>
        /// Fixed consent table keyed by the feature name that callers pass to
        /// IsConsentGrantedForFeatureAsync. It is built once per service instance in the
        /// constructor.
        /// </summary>
        private readonly Dictionary<string, ApplicationPermissionsDefinition> ApplicationTypes;

        /// <summary>
        /// All dependencies are injected. The constructor's only logic is filling the
        /// ApplicationTypes table.
        /// </summary>
        public InitialSetupService(
        ILocaleService localeService,
        IPropertyRepository propertyRepository,
        ISectionService sectionService,
        ICurrentPersonService currentPersonService,
        IInitialSetupRepository initialSetupRepository,
        IRoleService roleService,
        IDatabaseService databaseService,
        API.SD.Service.Interfaces.ISectionService sectionApiService,
        IEntraService entraService)
        {
            this.localeService = localeService;
            this.propertyRepository = propertyRepository;
            this.sectionService = sectionService;
            this.sectionApiService = sectionApiService;
            this.currentPersonService = currentPersonService;
            this.initialSetupRepository = initialSetupRepository;
            this.roleService = roleService;
            this.databaseService = databaseService;
            this.entraService = entraService;
            // In every entry RequiredPermissionCount equals the number of listed keys, so a
            // feature needs all of its keys to be assigned. Some keys are shared by several
            // features.
            ApplicationTypes = new Dictionary<string, ApplicationPermissionsDefinition>
            {
                // Profile portraits
                { "UserPortraits", new (IWebServiceAuthenticationProvider.ApplicationType.UserPortraitSynchronization, 1, [ "df021288-bdef-4463-88db-98f22de89214" ]) },
                    // User availability/presence
                { "UserPresence", new (IWebServiceAuthenticationProvider.ApplicationType.UsersPresence, 1, [ "a70e0c2d-e793-494c-94c4-118fa0a67f42" ]) },
                { "AutomaticReplies", new  (IWebServiceAuthenticationProvider.ApplicationType.AutomaticReplies, 1, [ "40f97065-369a-49f4-947c-6a255697ae91" ]) },
                { "Calendar", new (IWebServiceAuthenticationProvider.ApplicationType.Calendar, 1, [ "798ee544-9d2d-430c-a058-570e29e34338" ]) },
                { "Shifts", new (IWebServiceAuthenticationProvider.ApplicationType.Shifts, 1, [ "7b2ebf90-d836-437f-b90d-7b62722c4456" ]) },
                {
                    "Intune",
                    new (IWebServiceAuthenticationProvider.ApplicationType.Intune, 3,
                    [
                        "2f51be20-0bb4-4fed-bf7b-db946066c75e",
                        "df021288-bdef-4463-88db-98f22de89214",
                        "06a5fe6d-c49d-46a7-b082-56b1b14103c7",
                    ]) },

                { "TeamsNotifications", new (IWebServiceAuthenticationProvider.ApplicationType.TeamsNotification, 2, [
                    "e12dae10-5a57-4817-b79d-dfbec5348930",
                    "9ce09611-f4f7-4abd-a629-a05450422a97"
                ]) },

                {
                    "M365Licenses",
                    new (IWebServiceAuthenticationProvider.ApplicationType.M365Licenses, 2,
                    [
                        "df021288-bdef-4463-88db-98f22de89214",
                        "498476ce-e0fe-48b0-b801-37ba7e2685c6"
                    ]) }
            };
        }

        /// <summary>
        /// Builds every section model in enum order and merges their statuses into the stored JSON.
        /// The whole payload is written back once at the end.
        /// </summary>
        public async Task<IEnumerable<InitialSetupSectionBaseModel>> LoadAllAsync(CancellationToken token)
        {
            List<InitialSetupSectionBaseModel> sections = [];

            // status JSON
            var statusJson = propertyRepository.InitialSetup_Status.Value;
            InitialSetupStatusPayload payload;
            if (string.IsNullOrWhiteSpace(statusJson))
            {
                payload = new InitialSetupStatusPayload();
            }
            else
            {
                try
                {
                    payload = JsonConvert.DeserializeObject<InitialSetupStatusPayload>(statusJson) ?? new InitialSetupStatusPayload();
                }
                catch
                {
                    payload = new InitialSetupStatusPayload();
                }
            }

            // This loop covers every enum value, so an InitialSetupSection member that has no case
            // in LoadAsync makes the whole load throw NotImplementedException.
            foreach (var type in Enum.GetValues<InitialSetupSection>())
            {
                var section = await this.LoadAsync(type, token);

                // mark completion in JSON if needed
                if (section.Completed)
                    UpdateSectionStatus(section.SectionId, InitialSetupStatus.Completed);

                sections.Add(section);

                // sync payload; a Completed mark that the updates above stored after the payload
                // was read is kept
                var storedJson = propertyRepository.InitialSetup_Status.Value;
                if (payload.Get(type) == InitialSetupStatus.Todo)
                    payload.Set(type, storedJson != statusJson && JsonConvert.DeserializeObject<InitialSetupStatusPayload>(storedJson).Get(type) == InitialSetupStatus.Completed ? InitialSetupStatus.Completed : section.Status);
            }

            // save updated status
            propertyRepository.InitialSetup_Status.Value = JsonConvert.SerializeObject(payload);
           
            return sections;
        }

        /// <summary>
        /// Dispatches to the builder for one section. Only the service-catalog and
        /// remove-sample-data models get Available set here.
        /// </summary>
        public async Task<InitialSetupSectionBaseModel> LoadAsync(InitialSetupSection section, CancellationToken cancellationToken)
        {
            var dbLocaleId = API.Common.Database.GetDbInfo().iDbLocaleId;
            // Only these two database locale ids make the language-dependent sections available.
            bool availableForLang = dbLocaleId == 1029 || dbLocaleId == 1033;

            switch (section)
            {
                case InitialSetupSection.OrganizationsDefaults:
                    return await GetOrganizationsDefaultsModelAsync(cancellationToken);

                case InitialSetupSection.UserProvisioning:
                    return await GetUserProvisioningModelAsync(cancellationToken);

                case InitialSetupSection.MicrosoftIntune:
                    return await GetMicrosoftIntuneModelAsync(cancellationToken);

                case InitialSetupSection.ServiceCatalog:
                    var serviceCatalogModel = await GetServiceCatalogSectionModel(cancellationToken);
                    // The service catalog also needs SD activation, while sample-data removal
                    // depends on the locale alone.
                    serviceCatalogModel.Available = availableForLang && ActivationHelper.IsSdActivated;
                    return serviceCatalogModel;

                case InitialSetupSection.MicrosoftTeams:
                    return GetMicrosoftTeamsModel();

                case InitialSetupSection.MicrosoftLicenses:
                    return await GetMicrosoftLicensesModelAsync(cancellationToken);

                case InitialSetupSection.OutboundInboundEmails:
                    return await GetOutboundInboundEmailsSectionModel(cancellationToken);

                case InitialSetupSection.AdditionalSteps:
                    return new AdditionalStepsModel();

                case InitialSetupSection.Reporting:
                    return new ReportingModel();

                case InitialSetupSection.RemoveSampleData:
                    return new RemoveSampleDataModel { Available = availableForLang };
                default:
                    // Any section without a case ends up here, including members added to the enum
                    // later.
                    throw new NotImplementedException();
            }
        }

        public void UpdateSectionStatus(InitialSetupSection section, InitialSetupStatus status)
        {
            var statusJson = propertyRepository.InitialSetup_Status.Value;
            InitialSetupStatusPayload payload;
            if (string.IsNullOrWhiteSpace(statusJson))
            {
                payload = new InitialSetupStatusPayload();
            }
            else
            {
                try
                {
                    // This reads the stored JSON again on every call, so it sees changes that
                    // other calls made after LoadAllAsync read its own copy.
                    payload = JsonConvert.DeserializeObject<InitialSetupStatusPayload>(statusJson);
                }
                catch
                {
                    payload = new InitialSetupStatusPayload();
                }
            }

            var currentStatus = payload.Get(section);

            // Moving Microsoft Teams to Completed also sets a Teams-notification profile value for
            // the current person. This side effect runs whenever the stored status is not already
            // Completed, even when the status write below is skipped.
            if (section == InitialSetupSection.MicrosoftTeams && currentStatus != InitialSetupStatus.Completed && status == InitialSetupStatus.Completed)
            {
                var personId = PersonPrincipal.CurrentPersonId;
                API.Common.Model.Database.ProfileValue.InsertOrUpdate(personId, "Software\\ALC\\Service Desk\\SendNotificationByTeams", null, 1, false);
            }

            if (currentStatus == InitialSetupStatus.Todo)
            {
                payload.Set(section, status);
                propertyRepository.InitialSetup_Status.Value = JsonConvert.SerializeObject(payload);
            }
        }

        #region Get section models
        /// <summary>
        /// Returns the empty model unchanged when its Available flag is false. Otherwise it fills a
        /// model with the enabled languages, time zones and theme settings.
        /// </summary>
        private async Task<InitialSetupSectionBaseModel> GetOrganizationsDefaultsModelAsync(CancellationToken cancellationToken)
        {
            var emptyModel = new OrganizationsDefaultsModel();
            // The default locale id both preselects the matching language item and becomes
            // DefaultLanguageId.
            var defaultLanguageId = tLocale.GetDefaultDbLocaleId();

            if (!emptyModel.Available) return emptyModel;

            return new OrganizationsDefaultsModel
            {
                AllEnabledLocales = localeService.GetEnabledLanguageNames().Select(x => new SelectListItem
                {
                    Text = x.Name,
                    Value = x.Id.ToString(),
                    Selected = x.Id == defaultLanguageId,
                }),
                DefaultLanguageId = defaultLanguageId,
                DefaultTimeZoneUid = propertyRepository.DefaultTimeZone.Value,
                AllTimeZones = await localeService.GetAllTimeZonesAsync(cancellationToken),
                SelectedTheme = propertyRepository.WebApp_DefaultThemeId.Value,
                AllowUsersToChangeTheme = propertyRepository.WebApp_AllowThemeChange.Value,
            };
        }

        /// <summary>
        /// The feature model's Description and Label are cleared after InitSettings, so this
        /// section shows no feature text. Whether the Intune feature is enabled comes from the
        /// repository.
        /// </summary>
        private async Task<InitialSetupSectionBaseModel> GetMicrosoftIntuneModelAsync(CancellationToken cancellationToken)
        {
            var model = new MicrosoftIntuneModel
            {
                Intune = entraService.CreateFeatureModel<IntuneFeatureModel>()
            };

            entraService.InitSettings(model.Intune, true, true);
            model.Intune.Description = string.Empty;
            model.Intune.Label = string.Empty;

            model.IsLoggedByEntra = IsLoggedByEntra();

            model.IsIntuneFeatureEnbled = await initialSetupRepository.IsEntraFeatureEnabledAsync(IWebServiceAuthenticationProvider.ApplicationType.Intune, cancellationToken);

            return model;
        }

        /// <summary>
        /// Same steps as the Intune builder, applied to the M365 license import feature.
        /// </summary>
        private async Task<InitialSetupSectionBaseModel> GetMicrosoftLicensesModelAsync(CancellationToken cancellationToken)
        {
            var model = new MicrosoftLicensesModel
            {
                MicrosoftLicenses = entraService.CreateFeatureModel<M365LicenseImportModel>()
            };

            entraService.InitSettings(model.MicrosoftLicenses, true, true);
            model.MicrosoftLicenses.Description = string.Empty;
            model.MicrosoftLicenses.Label = string.Empty;

            model.IsLoggedByEntra = IsLoggedByEntra();

            model.IsMicrosoftLicensesEnabled = await initialSetupRepository.IsEntraFeatureEnabledAsync(IWebServiceAuthenticationProvider.ApplicationType.M365Licenses, cancellationToken);

            return model;
        }

        /// <summary>
        /// This is the only synchronous builder. Unlike the Intune and license builders, it fills
        /// Description and Label with localized Teams texts.
        /// </summary>
        private InitialSetupSectionBaseModel GetMicrosoftTeamsModel()
        {
            var model = new MicrosoftTeamsModel
            {
                Notifications = entraService.CreateFeatureModel<TeamsNotificationsFeatureModel>()
            };

            entraService.InitSettings(model.Notifications, true, true);
            model.Notifications.Description = Localization.ProvideConsentToReceiveNotifications;
            model.Notifications.Label = Localization.NotificationsInMicrosoftTeams;
            model.IsLoggedByEntra = IsLoggedByEntra();

            return model;
        }

        /// <summary>
        /// Sets up five Entra feature models, each with InitSettings and a localized description.
        /// It then reads token, SCIM URL and feature-enabled state, and can mark the section
        /// Completed while it loads.
        /// </summary>
        private async Task<InitialSetupSectionBaseModel> GetUserProvisioningModelAsync(CancellationToken cancellationToken)
        {
            var model = new UserProvisioningModel
            {
                Portraits = entraService.CreateFeatureModel<UserPortraitsFeatureModel>()
            };

            entraService.InitSettings(model.Portraits, true, true);
            model.Portraits.Description = Localization.ProvideConsentToImportUsersPortraits;

            model.UserPresence = entraService.CreateFeatureModel<UserPresenceFeatureModel>();
            entraService.InitSettings(model.UserPresence, true, true);
            model.UserPresence.Description = Localization.ProvideConsentToDisplayPresenceStatus;

            model.AutoReplies = entraService.CreateFeatureModel<AutoRepliesFeatureModel>();
            entraService.InitSettings(model.AutoReplies, true, true);
            model.AutoReplies.Description = Localization.ProvideConsentToSyncAutoReplies;

            model.Calendar = entraService.CreateFeatureModel<CalendarFeatureModel>();
            entraService.InitSettings(model.Calendar, true, true);
            model.Calendar.Description = Localization.ProvideConsentToSyncCalendar;

            model.Shifts = entraService.CreateFeatureModel<ShiftsFeatureModel>();
            entraService.InitSettings(model.Shifts, true, true);
            model.Shifts.Description = Localization.ProvideConsentToSyncShifts;

            model.IsTokenGenerated = await initialSetupRepository.WasSecretTokenGeneratedAsync(cancellationToken);

            var scimUrl = propertyRepository.RestApiUrl.Value;

            // A blank RestApiUrl is passed through unchanged. Otherwise a slash is added if
            // missing and Scim appended, so "api" and "api/" both become "api/Scim".
            if (!string.IsNullOrEmpty(scimUrl))
            {
                if (!scimUrl.EndsWith('/')) scimUrl += '/';
                scimUrl += "Scim";
            }

            model.ScimRestApiUrl = scimUrl;

            model.IsPortraitsFeatureEnabled = await initialSetupRepository.IsEntraFeatureEnabledAsync(IWebServiceAuthenticationProvider.ApplicationType.UserPortraitSynchronization, cancellationToken);
            model.IsUserPresenceFeatureEnabled = await initialSetupRepository.IsEntraFeatureEnabledAsync(IWebServiceAuthenticationProvider.ApplicationType.UsersPresence, cancellationToken);
            model.IsAutoRepliesFeatureEnabled = await initialSetupRepository.IsEntraFeatureEnabledAsync(IWebServiceAuthenticationProvider.ApplicationType.AutomaticReplies, cancellationToken);
            model.IsCalendarFeatureEnabled = await initialSetupRepository.IsEntraFeatureEnabledAsync(IWebServiceAuthenticationProvider.ApplicationType.Calendar, cancellationToken);
            model.IsShiftsFeatureEnabled = await initialSetupRepository.IsEntraFeatureEnabledAsync(IWebServiceAuthenticationProvider.ApplicationType.Shifts, cancellationToken);

            //Token is generated and at least one entra user is in the database
            var isTokenGenerated = await initialSetupRepository.IsAnyOtherEntraUserInDatabaseAsync(cancellationToken);

            if (isTokenGenerated && model.IsTokenGenerated)
            {
                this.UpdateSectionStatus(InitialSetupSection.UserProvisioning, InitialSetupStatus.Completed);
                model.IsLoggedByEntra = IsLoggedByEntra();
                return model;
            }

            model.IsLoggedByEntra = IsLoggedByEntra();

            return model;
        }
        /// <summary>
        /// A person with no authentication type compares the enum default against EntraId.
        /// </summary>
        private bool IsLoggedByEntra() => currentPersonService.GetCurrentPersonAuthenticationType().GetValueOrDefault() == AuthenticationType.EntraId;

        /// <summary>
        /// Pairs whether the catalog is still the default one with the extended catalog's root
        /// services for the view.
        /// </summary>
        private async Task<InitialSetupSectionBaseModel> GetServiceCatalogSectionModel(CancellationToken cancellationToken)
        {
            var isServiceCatalogDefault = await initialSetupRepository.IsServiceCatalogDefaultAsync(cancellationToken);
            var rootSections = await sectionService.GetExtendedCatalogRootServicesAsync(cancellationToken);
            return new ServiceCatalogModel { RootSections = rootSections, IsServiceCatalogDefault = isServiceCatalogDefault };
        }

        private async Task<InitialSetupSectionBaseModel> GetOutboundInboundEmailsSectionModel(CancellationToken cancellationToken)
        {
            // Falls back to an empty model when the repository has no stored settings.
            var model = await initialSetupRepository.GetOutboundInboundEmailsModelAsync(cancellationToken) ?? new OutboundInboundEmailsModel();

            int outboundAuthTypeId = await initialSetupRepository.GetSendEmailMethodTypeIdForOutboundEmailsAsync(cancellationToken);
            bool exists = await initialSetupRepository.ExistsSectionWithNonGraphApiConnectionTypeAsync(cancellationToken);

            // Mail counts as configured elsewhere when the stored send-method id is not 1, the
            // value SaveOutboundInboundEmailsAsync writes, or when the repository finds a section
            // with another connection type.
            model.ConfiguredElsewhere = outboundAuthTypeId != 1 || exists;

            return model;
        }
        #endregion

        #region Handle save sections
        /// <summary>
        /// Moves each chosen service with the single-argument Move, then moves the default root
        /// services into the extended catalog folder.
        /// </summary>
        public async Task SaveServiceCatalogAsync(IEnumerable<int> serviceIds, CancellationToken cancellationToken)
        {
            int extendedServiceFolderId = sectionService.GetExtendedCatalogFolderId();
            // The default root ids are fetched before any move, so the second loop works on the
            // roots as they were when the call began.
            var sectionIds = await sectionService.GetDefaultRootServiceIdsAsync(cancellationToken);

            foreach (var serviceId in serviceIds)
                API.SD.Section.Move(serviceId);

            foreach (var folderId in sectionIds)
                API.SD.Section.Move(folderId, extendedServiceFolderId);
        }

        /// <summary>
        /// Adds a main-solver right and, when an SLA exists, a default SLA right for every section
        /// selected below. For a simple catalog the default root services are used and serviceIds
        /// is ignored.
        /// </summary>
        public async Task SetupServiceRightsAsync(IEnumerable<int> serviceIds, bool isSimpleCatalog, CancellationToken cancellationToken = default)
        {
            int authorId = currentPersonService.GetCurrentPersonId();
            int localeId = databaseService.GetInfo().iDbLocaleId;

            // Role names are looked up in the database locale's culture, so role lookup depends on
            // localized resource strings.
            var culture = new CultureInfo(localeId);

            // If a resource is missing, the English key is used as the role name.
            string solversRoleName = Localization.ResourceManager.GetString("Solvers", culture) ?? "Solvers";
            string requestersRoleName = Localization.ResourceManager.GetString("Requesters", culture) ?? "Requesters";

            // A role that cannot be found yields id 0, which is then written into the rights
            // as-is.
            int solversRoleId = roleService.GetByName(solversRoleName)?.iRoleId ?? 0;
            int requestersRoleId = roleService.GetByName(requestersRoleName)?.iRoleId ?? 0;
            int everyoneRoleId = roleService.GetSystemRole(RoleBehavior.BehaviorId.Everyone)?.iRoleId ?? 0;

            // The SLA with the lowest id serves as the default for every section. When none
            // exists, the SLA rights are skipped.
            var defaultSla = sectionService.GetSlaWithLowestId();

            IEnumerable<int> defaultSectionIds = isSimpleCatalog
                ? await sectionService.GetDefaultRootServiceIdsAsync(cancellationToken)
                : serviceIds;

            foreach (var sectionId in defaultSectionIds)
            {
                // Solvers become the only main solver, with all other flags off. The Everyone role
                // is set as the requester role.
                var right = new tHdSectionRights
                {
                    liHdSectionRightsHdSectionId = sectionId,
                    liHdSectionRightsRoleId = solversRoleId,
                    MainSolver = true,
                    Solver = false,
                    Manager = false,
                    Reader = false,
                    ExceptionalSolver = false,
                    TicketReporter = false,
                    SolverGroup = false,
                    RequesterRoleId = everyoneRoleId
                };

                sectionApiService.AddRight(right, authorId);

                if (defaultSla != null)
                {
                    var slaRight = new tSlaRights
                    {
                        liSlaRightsSlaId = defaultSla.iSlaId,
                        liSlaRightsRoleId = requestersRoleId,
                        liHdSectionId = sectionId,
                        bSlaRightsDefault = true
                    };
                    sectionApiService.AddSlaRight(slaRight, authorId);
                }

                // Inheritance is recalculated only for explicitly chosen services, and only when
                // the section can be loaded.
                if (!isSimpleCatalog)
                {
                    var existingSection = sectionApiService.GetById(sectionId);

                    if (existingSection is not null)
                    {
                        sectionApiService.RecalculateInheritance(sectionId);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the outbound mail setting with fixed SMTP values and the model's credentials.
        /// It then sets inbound loading and the sender address for every service within one
        /// connection-scope transaction.
        /// </summary>
        public async Task SaveOutboundInboundEmailsAsync(OutboundInboundEmailsModel model, CancellationToken cancellationToken)
        {
            using var scope = ConnectionScope.Get();
            scope.BeginTransaction();

            // The old outbound setting is deleted before the new one is inserted.
            await initialSetupRepository.DeleteOutboundMessageSettingAsync(cancellationToken);

            // Host, port 587, SSL and send-method id 1 are constant; only the client, tenant,
            // secret and mailbox come from the model.
            await initialSetupRepository.SetOutboundMessageSettingAsync(new tSmtp
            {
                sSmtpAddress = "smtp.office365.com",
                ClientId = model.ApplicationClientId,
                TenantId = model.ApplicationTenantId,
                ClientSecret = model.ClientSecret,
                SendEmailMethodTypeId = 1,
                nSmtpPort = 587,
                bSmtpSsl = true,
                sSmtpLogin = model.MailboxAddress
            }, cancellationToken);


            await initialSetupRepository.SetLoadingMessagesForServiceAsync(model, cancellationToken);

            await initialSetupRepository.SetEmailFoAllServicesAsync(model.OutboundAddress, cancellationToken);
            // The global standard sender address is set to the same outbound address given to
            // every service.
            API.Common.DbProperty.MimerexStandardSenderAddress = model.OutboundAddress;

            // The commit is reached only after every step above has finished without throwing.
            scope.CommitTransaction();
        }

        /// <summary>
        /// Writes the four organization defaults inside a transaction, then drops the cached copies
        /// so later reads see the new values.
        /// </summary>
        public void UpdateOrganizationDefaults(OrganizationsDefaultsModel model)
        {
            using var scope = ConnectionScope.Get();
            scope.BeginTransaction();

            // Cached properties are keyed by this prefix plus the property name.
            string ukeyPrefix = "tProperty_";

            API.Common.DbProperty.DefaultLanguageId = model.DefaultLanguageId;
            API.Common.DbProperty.DefaultTimeZone = model.DefaultTimeZoneUid;
            API.Common.DbProperty.WebApp_AllowThemeChange = model.AllowUsersToChangeTheme;
            API.Common.DbProperty.WebApp_DefaultThemeId = model.SelectedTheme;

            CacheUtil.RemoveItem(ukeyPrefix + nameof(API.Common.DbProperty.DefaultLanguageId));
            CacheUtil.RemoveItem(ukeyPrefix + nameof(API.Common.DbProperty.DefaultTimeZone));
            CacheUtil.RemoveItem(ukeyPrefix + "WebApp.AllowThemeChange");
            CacheUtil.RemoveItem(ukeyPrefix + "WebApp.DefaultThemeId");
            // The cached default locale id is dropped as well, because the organizations builder
            // reads it through tLocale.GetDefaultDbLocaleId.
            CacheUtil.RemoveItem("DefaultDbLocaleId");
            // The current person's cached data is cleared and their details refreshed so the new
            // defaults apply to the ongoing session.
            currentPersonService.ClearCacheForCurrentPerson();
            PersonPrincipal.Current.LocalIdentity.RefreshPersonDetails();

            scope.CommitTransaction();
        }

        /// <summary>
        /// Returns false for any feature name missing from ApplicationTypes. Otherwise consent
        /// requires the exact role count and, for mapped features, the enabled flag from the
        /// repository.
        /// </summary>
        public async Task<bool> IsConsentGrantedForFeatureAsync(string feature, CancellationToken cancellationToken = default)
        {
            if (ApplicationTypes.TryGetValue(feature, out var appPermissions))
            {
                bool enabled = true;

                var appType = GetAppTypeEnum(feature);

                // TeamsNotifications maps to Default, so for it only the assigned roles decide the
                // result and enabled stays true.
                if (appType != IWebServiceAuthenticationProvider.ApplicationType.Default)
                    enabled = await initialSetupRepository.IsEntraFeatureEnabledAsync(appType, cancellationToken);

                // Counts the assigned role ids that appear in the feature's key list. For Intune,
                // 2 of its 3 keys gives 2, which is not 3, so the result is false.
                var count = ApplicationToken.GetAssignedApplicationRoleIds(appPermissions.Feature).Count(r => appPermissions.PermissionKeys.Contains(r));

                return (count == appPermissions.RequiredPermissionCount) && enabled;
            }
            return false;
        }

        /// <summary>
        /// Feature names not listed here map to Default, which makes IsConsentGrantedForFeatureAsync
        /// skip the enabled check.
        /// </summary>
        private IWebServiceAuthenticationProvider.ApplicationType GetAppTypeEnum(string feature)
        {
            // For every name listed here, the result matches the Feature of the ApplicationTypes
            // entry with the same key.
            return feature switch
            {
                "UserPresence" => IWebServiceAuthenticationProvider.ApplicationType.UsersPresence,
                "UserPortraits" => IWebServiceAuthenticationProvider.ApplicationType.UserPortraitSynchronization,
                "AutomaticReplies" => IWebServiceAuthenticationProvider.ApplicationType.AutomaticReplies,
                "Calendar" => IWebServiceAuthenticationProvider.ApplicationType.Calendar,
                "Shifts" => IWebServiceAuthenticationProvider.ApplicationType.Shifts,
                "Intune" => IWebServiceAuthenticationProvider.ApplicationType.Intune,
                "M365Licenses" => IWebServiceAuthenticationProvider.ApplicationType.M365Licenses,
                _ => IWebServiceAuthenticationProvider.ApplicationType.Default
            };
        }

        #endregion
        /// <summary>
        /// Passes the repository's answer on unchanged.
        /// </summary>
        public async Task<bool> WasAnyUserImportedAsync(CancellationToken cancellationToken)
        {
            return await initialSetupRepository.WasAnyUserImportedAsync(cancellationToken);
        }

        /// <summary>
        /// Passes the repository's answer on unchanged. The user-provisioning builder reads the
        /// same flag.
        /// </summary>
        public async Task<bool> WasSecretTokenGeneratedAsync(CancellationToken cancellationToken)
        {
            return await initialSetupRepository.WasSecretTokenGeneratedAsync(cancellationToken);
        }
    }
}

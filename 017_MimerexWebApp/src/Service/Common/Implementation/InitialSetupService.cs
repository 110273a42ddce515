using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Context;
using Mimerex.API.SD;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Admin.InitialSetup;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.Common;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Shared.Enums;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System.Net.Mail;
using System.Reflection.Metadata.Ecma335;
using System.Security.Principal;
using static Mimerex.API.Context.IWebServiceAuthenticationProvider;
using static IAuthenticationService;
using OutboundEmailsSmtpService = Mimerex.WebApp.Models.OutboundEmailsSmtpService;
using OutboundEmailsModel = Mimerex.WebApp.Models.OutboundEmailsModel;
using System.Text;
using Microsoft.Graph;
using Breadcrumb = Mimerex.API.Common.Text.Breadcrumb;

namespace Mimerex.WebApp.Service.Common.Implementation
{
	//This InitialSetupService class is used for generating the Setup Wizard.
	//It is called by its controller's methods through DI and behavior depends on client's current choices.
	public class InitialSetupService : IInitialSetupService
	{
		private readonly IInitialSetupRepository initialSetupRepository;
		private readonly ILocaleService localeService;
		private readonly IPropertyRepository propertyRepository;
		/// <summary>
		/// The web-app section service supplies catalogue reads (root services, the extended folder
		/// id, the SLA), while the API section service below does the writes of rights and
		/// inheritance.
		/// </summary>
		private readonly WebApp.Service.SD.ISectionService sectionService;
		private readonly Mimerex.API.SD.Service.ISectionService sectionApiService;
		private readonly ICurrentPersonService currentPersonService;
		private readonly API.Common.Service.IRoleService roleService;
		private readonly API.Common.Service.IDatabaseService databaseService;

		public InitialSetupService(
			ILocaleService localeService,
			IPropertyRepository propertyRepository,
			WebApp.Service.SD.ISectionService sectionService,
			ICurrentPersonService currentPersonService,
			IInitialSetupRepository initialSetupRepository,
			API.Common.Service.IRoleService roleService,
			API.Common.Service.IDatabaseService databaseService,
			Mimerex.API.SD.Service.ISectionService sectionApiService)
		{
			this.localeService = localeService;
			this.propertyRepository = propertyRepository;
			this.sectionService = sectionService;
			this.sectionApiService = sectionApiService;
			this.currentPersonService = currentPersonService;
			this.initialSetupRepository = initialSetupRepository;
			this.roleService = roleService;
			this.databaseService = databaseService;
		}

		/// <summary>
		/// Shape of the JSON stored in the InitialSetup_Status property; it is deserialized and
		/// serialized as a whole on every status read and write.
		/// </summary>
		private class InitialSetupStatusPayload
		{
			public Dictionary<string, InitialSetupStatus> Sections { get; set; } = new();

			public void Set(InitialSetupSection section, InitialSetupStatus status)
				=> Sections[section.ToString()] = status;

			public InitialSetupStatus Get(InitialSetupSection section)
				=> Sections.TryGetValue(section.ToString(), out var s)
					? s
					: InitialSetupStatus.Todo;
		}

		#region Applications' Permissions Definitions

		/// <summary>
		/// Feature is the application type whose assigned role ids are checked, and
		/// RequiredPermissionCount is how many of PermissionKeys must appear among them.
		/// </summary>
		protected record ApplicationPermissionsDefinition(
			ApplicationType Feature,
			int RequiredPermissionCount,
			IEnumerable<string> PermissionKeys);

		/// <summary>
		/// Keys are the feature strings that callers pass to IsConsentGrantedForFeatureAsync; a
		/// string not listed here is reported as having no consent.
		/// </summary>
		private readonly Dictionary<string, ApplicationPermissionsDefinition> ApplicationTypes = new()
		{
			{
				"UserPortraits", // Getting User Portraits
				new(
					Feature: ApplicationType.UserPortraits,
					RequiredPermissionCount: 1,
					PermissionKeys: new[] { "df021288-bdef-4463-88db-98f22de89214" })
			},
			{
				"UserPresence", // Getting User Presence state
				new(
					Feature: ApplicationType.UserPresence,
					RequiredPermissionCount: 1,
					PermissionKeys: new[] { "a70e0c2d-e793-494c-94c4-118fa0a67f42" })
			},
			{
				"Intune", // Get Device Compliance details from Intune
				new(
					Feature: ApplicationType.Intune,
					RequiredPermissionCount: 3,
					PermissionKeys: new[]
					{
						"2f51be20-0bb4-4fed-bf7b-db946066c75e",
						"df021288-bdef-4463-88db-98f22de89214",
						"06a5fe6d-c49d-46a7-b082-56b1b14103c7"
					}
				)
			},
			{
				"TeamsNotifications", // Teams notification service
				new(
					Feature: ApplicationType.TeamsNotifications,
					RequiredPermissionCount: 2,
					PermissionKeys: new []
					{
						"e12dae10-5a57-4817-b79d-dfbec5348930",
						"9ce09611-f4f7-4abd-a629-a05450422a97"
					})
			},
			{
				"M365Licenses",
				new(
					Feature: ApplicationType.M365Licenses,
					RequiredPermissionCount: 2,
					PermissionKeys: new[] {
						"df021288-bdef-4463-88db-98f22de89214",
						"498476ce-e0fe-48b0-b801-37ba7e2685c6",
					})
			}
		};

		#endregion

		public async Task<IEnumerable<InitialSetupSectionBaseModel>> LoadAllAsync(CancellationToken token)
		{
			List<InitialSetupSectionBaseModel> sections = new List<InitialSetupSectionBaseModel>();

			// Snapshot of the stored statuses taken before any section is loaded; it is compared
			// again inside the loop to detect writes made meanwhile.
			string statusJson = propertyRepository.InitialSetup_Status.Value;

			InitialSetupStatusPayload payload;

			// A blank value, invalid JSON or a null result all fall back to an empty payload, so
			// loading never fails on a damaged status property.
			if (string.IsNullOrWhiteSpace(statusJson))
			{
				payload = new InitialSetupService.InitialSetupStatusPayload();
			}
			else
			{
				try
				{
					payload = JsonConvert.DeserializeObject<InitialSetupService.InitialSetupStatusPayload>(statusJson) ?? new InitialSetupService.InitialSetupStatusPayload();
				}
				catch
				{
					payload = new InitialSetupService.InitialSetupStatusPayload();
				}
			}

			// Every enum value is loaded, so each value needs a case in LoadAsync or this loop
			// throws from its default branch.
			foreach (InitialSetupSection type in Enum.GetValues<InitialSetupSection>())
			{
				var section = await LoadAsync(type, token);

				// This part is for Completed property in InitialSetupBaseModel
				// It's possible that the user checked some section first and then completed several steps from parent model in the Initial Setup Wizard
				// So we automatically update the InitialSetups + fill up the Model with real status (you can't uncomplete) and then display None checkbox in the form
				if (section.Completed)
					UpdateSectionStatus(section.SectionId, InitialSetupStatus.Completed);

				sections.Add(section);

				// A Completed mark that the updates above stored after the payload was read is kept.
				string storedJson = propertyRepository.InitialSetup_Status.Value;
				if (payload.Get(type) == InitialSetupStatus.Todo)
					payload.Set(type, storedJson != statusJson && JsonConvert.DeserializeObject<InitialSetupService.InitialSetupStatusPayload>(storedJson).Get(type) == InitialSetupStatus.Completed ? InitialSetupStatus.Completed : section.Status);
			}

			// Written once after the loop, so the stored map ends up with an entry for every
			// section.
			propertyRepository.InitialSetup_Status.Value = JsonConvert.SerializeObject(payload);

			return sections;
		}

		public async Task<InitialSetupSectionBaseModel> LoadAsync(InitialSetupSection section, CancellationToken cancellationToken)
		{
			// The locale comes from the database info, not from the current user, so section
			// availability is the same for every user of the database.
			int actualLangId = Database.GetDbInfo().iDbLocaleId;
			var availableForLang = actualLangId == 1029 || actualLangId == 1033; // EN or CZ

			switch (section)
			{
				case InitialSetupSection.OrganizationsDefaults:
					return await GetOrganizationsDefaultsModelAsync(cancellationToken);

				case InitialSetupSection.UserProvisioning:
					return await GetUserProvisioningModelAsync(cancellationToken);

				case InitialSetupSection.MicrosoftIntune:
					return await GetMicrosoftIntuneModelAsync(cancellationToken);

				case InitialSetupSection.ServiceCatalog:
					var initialSetupModel = await GetServiceCatalogSectionModel(cancellationToken);
					// The service catalogue section needs both a supported database language and
					// the SD activation, while sample-data removal below only needs the language.
					initialSetupModel.Available = availableForLang && ActivationHelper.IsSdActivated;
					return initialSetupModel;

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
					// Reached for an enum value that has no case above.
					throw new ArgumentOutOfRangeException(nameof(section));
			}
		}

		/// <summary>
		/// Update section status. If completed is changed to todo it is ignored.
		/// </summary>
		/// <param name="section">section to update</param>
		/// <param name="status">new value of status</param>
		public void UpdateSectionStatus(InitialSetupSection section, InitialSetupStatus status)
		{
			string statusJson = propertyRepository.InitialSetup_Status.Value;

			InitialSetupStatusPayload payload;
			if (string.IsNullOrWhiteSpace(statusJson))
			{
				payload = new InitialSetupService.InitialSetupStatusPayload();
			}
			else
			{
				try
				{
					payload = JsonConvert.DeserializeObject<InitialSetupService.InitialSetupStatusPayload>(statusJson);
				}
				catch
				{
					payload = new InitialSetupService.InitialSetupStatusPayload();
				}
			}

			InitialSetupStatus oldStatus = payload.Get(section);

			// Just in this case, when some user select Teams notification first and second when he directly completes/skips sections in the wizard
			if (section == InitialSetupSection.MicrosoftTeams && oldStatus != InitialSetupStatus.Completed && status == InitialSetupStatus.Completed)
				ProfileValue.InsertOrUpdate(PersonPrincipal.CurrentPersonId, "Software\\ALC\\Service Desk\\SendNotificationByTeams", null, 1, false);

			if (oldStatus == InitialSetupStatus.Todo)
			{
				payload.Set(section, status);
				propertyRepository.InitialSetup_Status.Value = JsonConvert.SerializeObject(payload);
			}
		}

		private async Task<InitialSetupSectionBaseModel> GetOrganizationsDefaultsModelAsync(CancellationToken cancellationToken)
		{
			InitialSetupSectionBaseModel model = new OrganizationsDefaultsModel();
			// Getting data into a model if the feature is available for actual culture
			int defaultDbLocaleId = tLocale.GetDefaultDbLocaleId();

			// Availability is read from a freshly created model; if it is false, the model is
			// returned without any locale, time zone or theme data.
			if (model.Available)
			{
				// The returned model is a new instance built from the enabled languages, the
				// default locale and the stored property values.
				model = new OrganizationsDefaultsModel
				{
					//Available - get only enabled languages
					AllEnabledLocales = localeService.GetEnabledLanguageNames().Select(x => new Microsoft.AspNetCore.Mvc.Rendering.SelectListItem
					{
						Text = x.Name,
						Value = x.Id.ToString(),
						Selected = x.Id == defaultDbLocaleId
					}),

					//Reading properties from the table Properties
					DefaultLanguageId = defaultDbLocaleId,
					DefaultTimeZoneUid = propertyRepository.DefaultTimeZone.Value,
					AllTimeZones = await localeService.GetAllTimeZonesAsync(cancellationToken),
					SelectedTheme = propertyRepository.WebApp_DefaultThemeId.Value,
					AllowUsersToChangeTheme = propertyRepository.WebApp_AllowThemeChange.Value
				};
			}

			return model;
		}

		public void UpdateOrganizationDefaults(OrganizationsDefaultsModel model)
		{
			// All four property writes, the cache clearing and the identity refresh happen inside
			// one transaction that is committed at the end.
			using (ScopeInfo scope = ConnectionScope.Get())
			{
				scope.BeginTransaction();
				// Cache keys for the stored properties are built from the property table's type
				// name followed by an underscore.
				const string cacheKeyPrefix = $"{nameof(tProperty)}_";

				DbProperty.DefaultLanguageId = model.DefaultLanguageId;
				DbProperty.DefaultTimeZone = model.DefaultTimeZoneUid;
				DbProperty.WebApp_AllowThemeChange = model.AllowUsersToChangeTheme;
				DbProperty.WebApp_DefaultThemeId = model.SelectedTheme;

				// Remove the existing values from the cache.
				CacheUtil.RemoveItem(cacheKeyPrefix + "DefaultLanguageId");
				CacheUtil.RemoveItem(cacheKeyPrefix + "DefaultTimeZone");
				CacheUtil.RemoveItem(cacheKeyPrefix + "WebApp.AllowThemeChange");
				CacheUtil.RemoveItem(cacheKeyPrefix + "WebApp.DefaultThemeId");
				// The default database locale has its own cache entry, separate from the property
				// keys, and the current person's cached data is cleared so the new defaults show
				// up for them.
				CacheUtil.RemoveItem("DefaultDbLocaleId");
				currentPersonService.ClearCacheForCurrentPerson();

				// Refreshes the LocalIdentity (LocalUser)
				PersonPrincipal.Current.LocalIdentity.RefreshPersonDetails();

				// Committed only after the cache entries are removed and the person details are
				// refreshed.
				scope.CommitTransaction();
			}
		}

		public async Task<bool> IsConsentGrantedForFeatureAsync(string feature, CancellationToken cancellationToken = default)
		{
			// An unlisted feature returns false without any repository or token lookup.
			if (ApplicationTypes.TryGetValue(feature, out ApplicationPermissionsDefinition appPermissions))
            {
                bool isApplicationEnabled = true;   //used only for Features with their own application type

                // TeamsNotifications has no mapping and yields Unknown, so its enabled flag stays
                // true and only its permission count decides.
                ApplicationType appType = GetAppTypeEnum(feature);
                if (appType != ApplicationType.Unknown)
                    isApplicationEnabled = await initialSetupRepository.IsEntraFeatureEnabledAsync(appType, cancellationToken);   

                // Counts the role ids assigned to the feature's application that appear in its
                // permission key list.
                int grantedPersmissionsCount = API.Internal.ApplicationToken.GetAssignedApplicationRoleIds(appPermissions.Feature).Count(r => appPermissions.PermissionKeys.Contains(r));

                // The count must match exactly and the feature must be enabled. Example: for
                // Intune, three keys are required, so an application holding two of them gives 2
                // != 3 and false.
                return grantedPersmissionsCount == appPermissions.RequiredPermissionCount && isApplicationEnabled;
            }
            return false;
		}

		/// <summary>
		/// Maps feature strings to the application types whose enabled flag is checked in
		/// IsConsentGrantedForFeatureAsync; any other string yields Unknown.
		/// </summary>
		private ApplicationType GetAppTypeEnum(string feature)
		{
			return feature switch
			{
				"UserPresence" => ApplicationType.UserPresence,
				"UserPortraits" => ApplicationType.UserPortraits,
				"Intune" => ApplicationType.Intune,
				"M365Licenses" => ApplicationType.M365Licenses,
				_ => ApplicationType.Unknown,
			};
		}

		public async Task<bool> WasAnyUserImportedAsync(CancellationToken cancellationToken)
		{
			return await initialSetupRepository.WasAnyUserImportedAsync(cancellationToken);
		}

		private async Task<InitialSetupSectionBaseModel> GetMicrosoftIntuneModelAsync(CancellationToken cancellationToken)
		{
			InitialSetupSectionBaseModel model = new MicrosoftIntuneModel
			{
				IsLoggedByEntra = IsLoggedByEntra(),
				IsIntuneFeatureEnbled = await initialSetupRepository.IsEntraFeatureEnabledAsync(ApplicationType.Intune, cancellationToken)
			};

			return model;
		}

		private async Task<InitialSetupSectionBaseModel> GetMicrosoftLicensesModelAsync(CancellationToken cancellationToken)
		{
			InitialSetupSectionBaseModel model = new MicrosoftLicensesModel
			{
				IsLoggedByEntra = IsLoggedByEntra(),
				IsMicrosoftLicensesEnabled = await initialSetupRepository.IsEntraFeatureEnabledAsync(ApplicationType.M365Licenses, cancellationToken)
			};

			return model;
		}

		private InitialSetupSectionBaseModel GetMicrosoftTeamsModel()
		{
			InitialSetupSectionBaseModel model = new MicrosoftTeamsModel { IsLoggedByEntra = IsLoggedByEntra() };

			return model;
		}

		private async Task<InitialSetupSectionBaseModel> GetUserProvisioningModelAsync(CancellationToken cancellationToken)
		{
			InitialSetupSectionBaseModel model = new UserProvisioningModel
			{
                IsPortraitsFeatureEnabled = await initialSetupRepository.IsEntraFeatureEnabledAsync(ApplicationType.UserPortraits, cancellationToken),
                IsUserPresenceFeatureEnabled = await initialSetupRepository.IsEntraFeatureEnabledAsync(ApplicationType.UserPresence, cancellationToken)
            };

            //There is someone imported from Entra ID - automatically check this section so no need to open it if it is selected
            bool didSomeoneFromEntraArrive = await initialSetupRepository.IsAnyOtherEntraUserInDatabaseAsync(cancellationToken);
			// When another Entra user is already in the database, the section is marked Completed
			// while loading, which LoadAllAsync then picks up from the stored JSON.
			if (didSomeoneFromEntraArrive)
			{
				UpdateSectionStatus(InitialSetupSection.UserProvisioning, InitialSetupStatus.Completed);
				model.IsLoggedByEntra = IsLoggedByEntra();
				return model;
			}

			model.IsLoggedByEntra = IsLoggedByEntra();

			return model;
		}

		private bool IsLoggedByEntra()
		{
			// A person with no authentication type gets the enum's default value and so compares
			// as not logged in through Entra unless that default is EntraId.
			return currentPersonService.GetCurrentPersonAuthenticationType().GetValueOrDefault() == AuthenticationType.EntraId;
		}

		private async Task<InitialSetupSectionBaseModel> GetServiceCatalogSectionModel(CancellationToken cancellationToken)
		{
			// Determines whether the service catalog has not been changed since installation
			bool isServiceCatalogDefault = await initialSetupRepository.IsServiceCatalogDefaultAsync(cancellationToken);

			// The root services of the extended catalogue are offered to the user as choices for
			// the catalogue root.
			IEnumerable<SectionListRecord> servicesList = await sectionService.GetExtendedCatalogRootServicesAsync(cancellationToken);

			return new ServiceCatalogModel { RootSections = servicesList, IsServiceCatalogDefault = isServiceCatalogDefault };
		}

		private async Task<InitialSetupSectionBaseModel> GetOutboundInboundEmailsSectionModel(CancellationToken cancellationToken)
		{
			OutboundInboundEmailsModel model = await initialSetupRepository.GetOutboundInboundEmailsModelAsync(cancellationToken);

			//Standard configuration is MS Graph API (OAuth) for both outbound and inbound
			int outboundAuthTypeId = await initialSetupRepository.GetSendEmailMethodTypeIdForOutboundEmailsAsync(cancellationToken);

			bool nonGraphApiSection = await initialSetupRepository.ExistsSectionWithNonGraphApiConnectionTypeAsync(cancellationToken);

			// 1 is the method type id that SaveOutboundInboundEmailsAsync stores for OAuth, so any
			// other outbound method, or any section using a non-Graph connection, marks the emails
			// as configured elsewhere.
			model.ConfiguredElsewhere = outboundAuthTypeId != 1 || nonGraphApiSection;

			return model;
		}

		public async Task SaveServiceCatalogAsync(IEnumerable<int> serviceIds, CancellationToken cancellationToken)
		{
			int extendedServiceFolderId = sectionService.GetExtendedCatalogFolderId();

			// The default root services are read before any move, so the list holds the root as it
			// was before the selected services arrive there.
			IEnumerable<int> defaultRootServiceIds = await sectionService.GetDefaultRootServiceIdsAsync(cancellationToken);

			// Move services from "Extended Service Catalog" to its root
			foreach (var serviceId in serviceIds)
			{
				// A null parent moves the selected service to the catalogue root.
				Section.Move(serviceId, null);
			}

			// Move default services from root to "Extended Service Catalog"
			foreach (int defaultRootServiceId in defaultRootServiceIds)
			{
				// The former defaults go into the extended folder; a selected id that was also a
				// default root service is moved to the root and then back into the folder.
				Section.Move(defaultRootServiceId, extendedServiceFolderId);
			}
		}

		public async Task SetupServiceRightsAsync(IEnumerable<int> serviceIds, bool isSimpleCatalog, CancellationToken cancellationToken = default)
		{
			int authorId = currentPersonService.GetCurrentPersonId();
			int actualLoc = databaseService.GetInfo().iDbLocaleId;
			System.Globalization.CultureInfo actualCulture = new(actualLoc);

			// Role names are looked up in the database locale's culture, and the English names are
			// used when no localized string exists.
			string? solversRoleName = Localization.ResourceManager.GetString("Solvers", actualCulture);
			string? requestersRoleName = Localization.ResourceManager.GetString("Requesters", actualCulture);
			// A missing role gives id 0, which is still written into the rights below.
			int solversRoleId = roleService.GetByName(solversRoleName ?? "Solvers")?.iRoleId ?? 0;
			int requestersRoleId = roleService.GetByName(requestersRoleName ?? "Requesters")?.iRoleId ?? 0;
			int everyoneRoleId = roleService.GetSystemRole(RoleBehavior.BehaviorId.Everyone)?.iRoleId ?? 0;
			tSla? defaultSla = sectionService.GetSlaWithLowestId();

			//In the full catalog solution we want to edit rights only for the ones of the default folder.extended catalog
			//For the simple catalog we want to edit all the rights
			IEnumerable<int> relevantRootServiceIds = isSimpleCatalog ? (await sectionService.GetDefaultRootServiceIdsAsync(cancellationToken)) : serviceIds;

			// With the simple catalogue the default root services get rights; otherwise only the
			// ids passed in do.
			foreach (var serviceSectionId in relevantRootServiceIds)
			{
				// Solvers become main solver of the service with every other solver flag off, and
				// the Everyone role is set as the requester role.
				tHdSectionRights right = new()
				{
					liHdSectionRightsHdSectionId = serviceSectionId,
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

				// The SLA with the lowest id becomes the requesters' default SLA for the service;
				// without any SLA this step is skipped.
				if (defaultSla is not null) //default extended setting
				{
					tSlaRights slaRight = new()
					{
						liSlaRightsSlaId = defaultSla.iSlaId,
						liSlaRightsRoleId = requestersRoleId,
						liHdSectionId = serviceSectionId,
						bSlaRightsDefault = true
					};
					sectionApiService.AddSlaRight(slaRight, authorId);
				}

				//IsSimpleSolution distincts which service options are being configured 
				if (!isSimpleCatalog)
				{
					// Solve right inheritance with the root service
					tHdSection defaultService = sectionApiService.GetById(serviceSectionId);

					if (defaultService is not null)
					{
						// Only for the full catalogue and only when the section exists is
						// inheritance recalculated after the rights are added.
						sectionApiService.RecalculateInheritance(serviceSectionId, false);
					}
				}
			}
		}

		public async Task SaveOutboundInboundEmailsAsync(OutboundInboundEmailsModel model, CancellationToken cancellationToken)
		{
			using ScopeInfo scope = ConnectionScope.Get();

			scope.BeginTransaction();

			// The existing outbound setting is deleted first, so the insert below leaves a single
			// outbound setting.
			await initialSetupRepository.DeleteOutboundMessageSettingAsync(cancellationToken);

			// Host, port, SSL and method type are fixed values; only the app credentials and the
			// mailbox login come from the model.
			tSmtp mailSenderTable = new()
			{
				sSmtpAddress = "smtp.office365.com",
				ClientId = model.ApplicationClientId,
				TenantId = model.ApplicationTenantId,
				ClientSecret = model.ClientSecret,
				SendEmailMethodTypeId = 1, // OAuth
				nSmtpPort = 587,
				bSmtpSsl = true,
				sSmtpLogin = model.MailboxAddress
			};

			//Saving MessageSetting to database table
			await initialSetupRepository.SetOutboundMessageSettingAsync(mailSenderTable, cancellationToken);

			//Saving LoadingMessages to database table
			await initialSetupRepository.SetLoadingMessagesForServiceAsync(model, cancellationToken);

			//Saving the sender address for all services
			await initialSetupRepository.SetEmailFoAllServicesAsync(model.OutboundAddress, cancellationToken);
			// The standard sender address property receives the same address that the repository
			// call above gave to the services.
			DbProperty.MimerexStandardSenderAddress = model.OutboundAddress;

			// The delete, the inserts and the property write are committed together at this point.
			scope.CommitTransaction();
		}
	}
}

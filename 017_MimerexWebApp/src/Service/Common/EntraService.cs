/*
 * Manages Microsoft Entra tenant records and the per-tenant integration features shown on an admin
 * settings screen. Tenants are created or renamed, removed inside a transaction, and issued SCIM
 * secret tokens of which only a SHA-256 hash is stored. Creation, token generation and removal
 * each write an audit record. The CreateFeatureModel overloads build feature view models in
 * layers: the parameterless one sets Available from module activation, the others fill IsEnabled
 * and edit state from the tenant row or application-wide properties. SetFeature and SaveFeatures
 * write those models back. MissingRights caches its answer on each model, so later checks reuse
 * the first permission lookup.
 */
using Mimerex.API.AI.Service.Interfaces;
using Mimerex.API.Common;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Auth;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Admin.Entra;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Service.SD.Interfaces;
using Mimerex.WebApp.ViewModels.Admin.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static Mimerex.API.Common.AuditLog;
using static Mimerex.API.Common.MSEntraTenant;

namespace Mimerex.WebApp.Service.Common
{
	public class EntraService : IEntraService
	{
		/// <summary>
		/// _propertyRepository holds application-wide settings such as file picker, To Do and
		/// SharePoint knowledge flags, which are read and written without any tenant id; the other
		/// dependencies serve tenant rows, token permissions, module activation and SharePoint site
		/// permissions.
		/// </summary>
		private readonly IPropertyRepository _propertyRepository;
		private readonly IEntraRepository _entraRepository;
		private readonly IApplicationTokenService _applicationTokenService;
		private readonly IActivationKeyService _activationKeyService;
		private readonly IAssistantSettingsService _assistantSettingsService;
		private readonly IMSEntraTenantService _msEntraTenantService;
		private readonly IKnowledgeBaseService _knowledgeBaseService;

		public EntraService(IPropertyRepository propertyRepository, IEntraRepository entraRepository, IApplicationTokenService applicationTokenService,
			IActivationKeyService activationKeyService, IAssistantSettingsService assistantSettingsService, IMSEntraTenantService msEntraTenantService,
			IKnowledgeBaseService knowledgeBaseService)
		{
			_propertyRepository = propertyRepository;
			_entraRepository = entraRepository;
			_applicationTokenService = applicationTokenService;
			_activationKeyService = activationKeyService;
			_assistantSettingsService = assistantSettingsService;
			_msEntraTenantService = msEntraTenantService;
			_knowledgeBaseService = knowledgeBaseService;
		}

		/// <summary>
		/// A nonzero id means an existing row, and only its Name is applied through Rename: other
		/// fields of the model are ignored and no audit is written. A zero id inserts the model,
		/// audits the creation against the current person, and returns the id the repository
		/// assigns.
		/// </summary>
		public int CreateOrUpdate(API.Common.Model.Database.AzureAdTenant model)
		{
			if (model == null)
			{
				throw new NullReferenceException("Model is null");
			}

			if (model.id != 0)
			{
				_entraRepository.Rename(model.id, model.Name);

				return model.id;
			}
			var id = _entraRepository.Create(model);

			LogAuditRecord(MessageType.MicrosoftEntraTenantCreated, new List<KeyValuePair<string, string>>
			{
				new ("Name", PersonPrincipal.CurrentPerson.sPerson),
			new ("ID", PersonPrincipal.CurrentPersonId.ToString()),
			new ("Entra tenant ID", model.AzureTenantId),
			new ("Entra tenant name", model.Name),
			}, true);
			return id; 
		}

		/// <summary>
		/// The M365Licenses column can be on for only one tenant, so it goes through
		/// SetFeatureAndDisableForOthers. Any other column name is set for this tenant alone.
		/// </summary>
		public void EnableFeature(string dbColumn, int tenantId)
		{
			if (dbColumn == "M365Licenses")
			{
				_entraRepository.SetFeatureAndDisableForOthers(tenantId, dbColumn, true);
			}
			else
			{
				_entraRepository.SetFeature(tenantId, dbColumn, true);
			}
		}

		/// <summary>
		/// Looks up the tenant first, so a missing id throws before any token is generated or
		/// stored. The 40-character token drawn from a 62-character alphabet is returned in
		/// plaintext only through the view model. Only its hex hash and the timestamp are
		/// persisted.
		/// </summary>
		public GenerateTokenViewModel GenerateSecretScimToken(int id)
		{
			var tenant = _entraRepository.GetById(id) ?? throw new Microsoft.VisualStudio.Services.Account.AadTenantNotFoundException($"Tenant with ID {id} was not found.");
			string rawToken;
			string hashedToken;
			// Captured once so that the stored timestamp and the returned LastGenerated are the
			// same value.
			var generated = DateTime.UtcNow;
			using (var sha256Hash = SHA256.Create())
			{
				// Generate a plaintext token
				rawToken = RandomNumberGenerator.GetString("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789", 40);
				// Encoding.Unicode is UTF-16LE, so the 40-character token hashes as 80 bytes. Any
				// check of a presented token has to hash with the same encoding, because UTF-8
				// bytes would produce a different digest.
				var rawValue = sha256Hash.ComputeHash(Encoding.Unicode.GetBytes(rawToken));

				// Convert byte array to a string
				StringBuilder builder = new StringBuilder();
				for (int i = 0; i < rawValue.Length; i++)
				{
					// "x2" turns each byte into two lowercase hex digits, for example 10 into
					// "0a", so the 32-byte digest becomes a 64-character string.
					builder.Append(rawValue[i].ToString("x2"));
				}
				hashedToken = builder.ToString();
			}

			_entraRepository.UpdateScimSecretToken(id, hashedToken, generated);

			LogAuditRecord(MessageType.MicrosoftEntraTenantSecretScimTokenCreated, new List<KeyValuePair<string, string>>
			{
				new ("Name", PersonPrincipal.CurrentPerson.sPerson),
				new ("ID", PersonPrincipal.CurrentPersonId.ToString()),
				new ("Entra tenant ID", tenant.AzureTenantId),
				new ("Entra tenant name", tenant.Name)
			}, true);

			return new GenerateTokenViewModel
			{
				LastGenerated = generated,
				Token = rawToken
			};
		}

		/// <summary>
		/// Zero is treated as "no tenant" and returns null without a repository call.
		/// </summary>
		public API.Common.Model.Database.AzureAdTenant GetById(int id)
		{
			if (id == 0)
			{
				return null;
			}
			return _entraRepository.GetById(id);
		}

		/// <summary>
		/// A null default from the repository becomes 0, matching the zero-means-none convention
		/// used by GetById and GetSettingsById.
		/// </summary>
		public async Task<int> GetDefaultTenantIdAsync(CancellationToken cancellationToken)
		{
			return (await _entraRepository.GetDefaultTenantIdAsync(cancellationToken)) ?? 0;
		}

		/// <summary>
		/// Combines the tenant row with the application-wide feature properties. Id 0 returns null.
		/// An unknown id gets an empty AzureAdTenant with default values, so callers can always
		/// dereference AzureAdTenantInfo.
		/// </summary>
		public EntraModel GetSettingsById(int id)
		{
			if (id == 0)
			{
				return null;
			}
			var model = new EntraModel();
			model.AzureAdTenantInfo = GetById(id) ?? new API.Common.Model.Database.AzureAdTenant();
			model.FilePickerEnabled = _propertyRepository.Attachments_FilePicker_Enabled.Value;
			model.MicrosoftToDoEnabled = _propertyRepository.Microsoft_ToDo_Enabled.Value;
			model.KnowledgesFromSpEnabled = _propertyRepository.KnowledgeBase_Sharepoint_Enabled.Value;
			model.KnowledgesFromSpPath = _propertyRepository.KnowledgeBase_Sharepoint_Path.Value;

			return model;
		}

		/// <summary>
		/// Removes tenants in one transaction: users are disabled and groups detached before the
		/// tenant rows are deleted. Audit records are written only after CommitTransaction returns.
		/// </summary>
		public void Remove(IEnumerable<int> ids)
		{
			using(var transaction = ConnectionScope.Get())
			{
				transaction.BeginTransaction();

				// The snapshot is taken before deletion so that names and Entra ids are still
				// available for the audit loop. Every id that survives filtering must appear in
				// it, or First throws inside the loop.
				var tenants = MSEntraTenant.GetAll();
				// The current user's own tenant is dropped silently. For example, ids {3, 5} with
				// the user in tenant 5 removes only 3.
				var idsForRemoval = ids.Where(id => id != PersonPrincipal.CurrentPerson.AzureAdTenantId).ToList();
				// With nothing left to remove, the repository calls are skipped, but the
				// transaction still commits and the loop writes nothing.
				if (idsForRemoval.Any())
				{
					_entraRepository.DisableUsers(idsForRemoval);
					_entraRepository.RemoveTenantIdFromGroups(idsForRemoval);
					_entraRepository.Remove(idsForRemoval);
				}

				transaction.CommitTransaction();

				foreach (var id in idsForRemoval)
				{
					LogAuditRecord(MessageType.MicrosoftEntraTenantRemoved, new List<KeyValuePair<string, string>> {
					new ("Name", PersonPrincipal.CurrentPerson.sPerson),
					new ("ID", PersonPrincipal.CurrentPersonId.ToString()),
					new ("Entra tenant ID", tenants.First(t => t.id == id).AzureTenantId),
					new ("Entra tenant name", tenants.First(t => t.id == id).Name)
				}, true);
				}
			}
		}

		/// <summary>
		/// Dispatches on the runtime type of the model. Tenant features store IsEnabled only when
		/// all required permissions are granted: a feature posted as enabled while a permission is
		/// missing is stored as false. File picker, To Do and SharePoint knowledge go to
		/// application-wide properties, ignore dbTenantId, and skip the rights check.
		/// </summary>
		public void SetFeature(EntraFeatureModel model, int dbTenantId = 0)
		{
			switch (model)
			{
				case ImportUsersFeatureModel mImportFeature:
				{
					// One rights check on the shared model gates both of its columns.
					bool missingRights = MissingRights(mImportFeature);
					_entraRepository.SetFeature(dbTenantId, mImportFeature.ImportIntoAM.DbColumn, mImportFeature.ImportIntoAM.IsEnabled && !missingRights);
					_entraRepository.SetFeature(dbTenantId, mImportFeature.UseOrganizationStructure.DbColumn, mImportFeature.UseOrganizationStructure.IsEnabled && !missingRights);
					break;
				}
				case FilePickerFeatureModel mFilePickerFeature:
				{
					_propertyRepository.Attachments_FilePicker_Enabled.Value = mFilePickerFeature.IsEnabled;
					break;
				}
				case MicrosoftToDoFeatureModel mMicrosoftToDoFeature:
				{
					_propertyRepository.Microsoft_ToDo_Enabled.Value = mMicrosoftToDoFeature.IsEnabled;
					break;
				}
				case KnowledgesSharePointFeatureModel mKnSpFeature:
				{
					_propertyRepository.KnowledgeBase_Sharepoint_Enabled.Value = mKnSpFeature.IsEnabled;
					_propertyRepository.KnowledgeBase_Sharepoint_Path.Value = mKnSpFeature.StringParam;
					break;
				}
				case M365LicenseImportModel m365LicenseImportModel:
				{
					// Enabling M365 licenses for this tenant turns the column off for every other
					// tenant through the repository call.
					_entraRepository.SetFeatureAndDisableForOthers(dbTenantId, m365LicenseImportModel.DbColumn, m365LicenseImportModel.IsEnabled && !MissingRights(m365LicenseImportModel));
					break;
				}
				// Nothing is persisted for Teams notifications; their enabled state is derived
				// from granted rights each time the model is built.
				case TeamsNotificationsFeatureModel:
				{
					break;
				}
				default:
				{
					// Type patterns never match null, so a null model reaches this branch and is
					// ignored.
					if (model != null)
					{
						_entraRepository.SetFeature(dbTenantId, model.DbColumn, model.IsEnabled && !MissingRights(model));
					}
					break;
				}
			}
		}

		public bool TenantIdAlreadyExists(int? id, string tenantId)
		{
			return _entraRepository.TenantIdAlreadyExists(id, tenantId);
		}

		#region Settings and features
		/// <summary>
		/// Builds every feature model for one tenant, in display order. Id 0 makes GetSettingsById
		/// return null, and then only Id is set. The M365 licenses feature is created and listed
		/// only while the M365 module is activated.
		/// </summary>
		public EntraFeaturesModel GetFeaturesModel(int dbTenantId, bool init)
		{
			var entraModel = new EntraFeaturesModel
			{
				Id = dbTenantId,
			};
			var model = GetSettingsById(dbTenantId);
			if (model != null)
			{
				entraModel.ImportUsers = CreateFeatureModel<ImportUsersFeatureModel>(model);
				entraModel.UserPortraits = CreateFeatureModel<UserPortraitsFeatureModel>(model);
				entraModel.UserPresence = CreateFeatureModel<UserPresenceFeatureModel>(model);
				entraModel.AutomaticReplies = CreateFeatureModel<AutoRepliesFeatureModel>(model);
				entraModel.Calendar = CreateFeatureModel<CalendarFeatureModel>(model);
				entraModel.Shifts = CreateFeatureModel<ShiftsFeatureModel>(model);
				entraModel.TeamsNotifications = CreateFeatureModel<TeamsNotificationsFeatureModel>(model);
				entraModel.FilePicker = CreateFeatureModel<FilePickerFeatureModel>(model);
				entraModel.MicrosoftToDo = CreateFeatureModel<MicrosoftToDoFeatureModel>(model);
				entraModel.KnowledgesSharePoint = CreateFeatureModel<KnowledgesSharePointFeatureModel>(model);
				entraModel.KnowledgeBaseSharepointIndex = CreateFeatureModel<IndexKnowledgesSharePointFeatureModel>(model);
				entraModel.Intune = CreateFeatureModel<IntuneFeatureModel>(model);

				if (_activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.M365))
				{
					entraModel.M365Licenses = CreateFeatureModel<M365LicenseImportModel>(model);
				}
				entraModel.TenantName = model.AzureAdTenantInfo?.Name;

				// Cleared first so that the list holds exactly the entries added below, in this
				// order.
				entraModel.Features.Clear();
				entraModel.Features.Add(entraModel.ImportUsers);
				entraModel.Features.Add(entraModel.UserPortraits);
				entraModel.Features.Add(entraModel.UserPresence);
				entraModel.Features.Add(entraModel.AutomaticReplies);
				entraModel.Features.Add(entraModel.Calendar);
				entraModel.Features.Add(entraModel.Shifts);
				entraModel.Features.Add(entraModel.TeamsNotifications);
				entraModel.Features.Add(entraModel.FilePicker);
				entraModel.Features.Add(entraModel.MicrosoftToDo);
				entraModel.Features.Add(entraModel.KnowledgesSharePoint);
				entraModel.Features.Add(entraModel.KnowledgeBaseSharepointIndex);
				entraModel.Features.Add(entraModel.Intune);

				if (_activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.M365))
				{
					entraModel.Features.Add(entraModel.M365Licenses);
				}

				if (init)
				{
					foreach (var feature in entraModel.Features)
					{
						// With init true, both flags are true, so each feature gets its
						// MissingRights result cached and its ConsentLink filled.
						InitSettings(feature, init, init);
					}
				}
			}
			return entraModel;
		}

		/// <summary>
		/// Teams notifications are not saved because they have no stored state. The three
		/// application-wide features are passed without a tenant id. M365 licenses are written only
		/// while the module is activated, so a posted value is otherwise ignored.
		/// </summary>
		public void SaveFeatures(EntraFeaturesModel model)
		{
			SetFeature(model.ImportUsers, model.Id);
			SetFeature(model.UserPortraits, model.Id);
			SetFeature(model.UserPresence, model.Id);
			SetFeature(model.AutomaticReplies, model.Id);
			SetFeature(model.Calendar, model.Id);
			SetFeature(model.Shifts, model.Id);
			SetFeature(model.FilePicker);
			SetFeature(model.MicrosoftToDo);
			SetFeature(model.KnowledgesSharePoint);
			SetFeature(model.KnowledgeBaseSharepointIndex, model.Id);
			SetFeature(model.Intune, model.Id);

			if (_activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.M365))
			{
				SetFeature(model.M365Licenses, model.Id);
			}
		}

		/// <summary>
		/// Creates a fresh model and sets only its Available flag from module activation and
		/// settings. Types not listed here are marked unavailable.
		/// </summary>
		public TFeatureModel CreateFeatureModel<TFeatureModel>() where TFeatureModel : EntraFeatureModel, new()
		{
			var model = new TFeatureModel();
			switch (model)
			{
				case ImportUsersFeatureModel mImportFeature:
				{
					var available = _activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.AccessManagement);
					mImportFeature.ImportIntoAM.Available = available;
					mImportFeature.UseOrganizationStructure.Available = available;
					break;
				}
				case UserPortraitsFeatureModel mPortraitsFeature:
				{
					mPortraitsFeature.Available = true;
					break;
				}
				case UserPresenceFeatureModel mPresenceFeature:
				{
					mPresenceFeature.Available = _activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.Presence) ||
						_activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.SD);
					break;
				}
				case AutoRepliesFeatureModel mImportAutomaticRepliesFeature:
				{
					mImportAutomaticRepliesFeature.Available = _activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.Presence) ||
						_activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.SD);
					break;
				}
				case CalendarFeatureModel mCalendarFeature:
				{
					mCalendarFeature.Available = _activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.Presence) ||
						_activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.SD);
					break;
				}
				case ShiftsFeatureModel mShiftsFeature:
				{
					mShiftsFeature.Available = _activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.Presence) ||
						_activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.SD);
					break;
				}
				case TeamsNotificationsFeatureModel mNotificationsFeature:
				{
					mNotificationsFeature.Available = _activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.SDBridge);
					break;
				}
				case FilePickerFeatureModel mFilePickerFeature:
				{
					mFilePickerFeature.Available = _activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.Presence) ||
						_activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.SD);
					break;
				}
				case MicrosoftToDoFeatureModel mMicrosotToDoFeature:
				{
					mMicrosotToDoFeature.Available = _activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.Presence) ||
						_activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.SD);
					break;
				}
				case KnowledgesSharePointFeatureModel mKnSpFeature:
				{
					// Presence and SD activation gate most features; SharePoint knowledge needs
					// ServiceDeskAI instead.
					mKnSpFeature.Available = _activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.ServiceDeskAI);
					break;
				}
				case IndexKnowledgesSharePointFeatureModel mIndexKnSpFeature:
				{
					// Indexing requires ServiceDeskAI, the AzureOpenAI property and semantic
					// search together. GetSharePointPermissions runs here before callers have
					// filled TenantId and StringParam; the EntraModel overload calls it again
					// after filling them.
					mIndexKnSpFeature.Available = _activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.ServiceDeskAI) &&
						_propertyRepository.AzureOpenAI_Enabled.Value && _assistantSettingsService.IsSemanticSearchAvailable();
					GetSharePointPermissions(mIndexKnSpFeature);
					break;
				}
				case IntuneFeatureModel mIntuneFeature:
				{
					mIntuneFeature.Available = _activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.Intune);
					// The localized description gets an extra note only when the Devices module is
					// active; otherwise an empty string is inserted.
					mIntuneFeature.Description = string.Format(Localization.IntuneFeatureDescription,
						(_activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.Devices) ? Localization.FeatureCanBeEnabledOnlyOnOneTenant : ""));
					break;
				}
				case M365LicenseImportModel mM365LicenseFeature:
				{
					mM365LicenseFeature.Available = _activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.M365);
					break;
				}
				default:
				{
					model.Available = false;
					break;
				}
			}
			return model;
		}

		/// <summary>
		/// Builds a model from explicit values. It is used for Intune and M365 licenses, whose
		/// IsEnabled comes from the tenant row and whose EnabledOnDifferentTenant looks across all
		/// tenants. Teams notifications ignore isEnabled and are enabled exactly when no rights are
		/// missing.
		/// </summary>
		public TFeatureModel CreateFeatureModel<TFeatureModel>(bool isEnabled = false, string tenantId = "", int dbTenantId = 0) where TFeatureModel : EntraFeatureModel, new()
		{
			var model = CreateFeatureModel<TFeatureModel>();
			model.DbTenantId = dbTenantId;
			model.TenantId = tenantId;

			switch (model)
			{
				case TeamsNotificationsFeatureModel tnFeatureModel:
				{
					tnFeatureModel.IsEnabled = !MissingRights(tnFeatureModel);
					break;
				}
				case IntuneFeatureModel intuneFeatureModel:
				{
					intuneFeatureModel.IsEnabled = isEnabled;
					var tenantsEnabled = _msEntraTenantService.GetByFeature(Feature.Intune);
					// True when any tenant with Intune enabled has another Entra id. For example,
					// enabled tenants {A, B} with tenantId A gives true because of B.
					intuneFeatureModel.EnabledOnDifferentTenant = tenantsEnabled.Any(t => t.AzureTenantId != tenantId);
					break;
				}
				case M365LicenseImportModel m365LicenseImportModel:
				{
					m365LicenseImportModel.IsEnabled = isEnabled;
					var tenantsEnabled = _msEntraTenantService.GetByFeature(Feature.M365Licenses);
					m365LicenseImportModel.EnabledOnDifferentTenant = tenantsEnabled.Any(t => t.AzureTenantId != tenantId);
					break;
				}
				default:
				{
					model.IsEnabled = isEnabled;
					break;
				}
			}

			return model;
		}

		/// <summary>
		/// Fills a fresh model from tenant data and then decides IsEditDisabled. A null entraModel
		/// returns a model that only has Available set. AzureAdTenantInfo is read without a null
		/// check, which relies on GetSettingsById always filling it.
		/// </summary>
		public TFeatureModel CreateFeatureModel<TFeatureModel>(EntraModel entraModel) where TFeatureModel : EntraFeatureModel, new()
		{
			var model = CreateFeatureModel<TFeatureModel>();
			if (entraModel != null)
			{
				model.DbTenantId = entraModel.AzureAdTenantInfo.id;
				model.TenantId = entraModel.AzureAdTenantInfo.AzureTenantId;

				switch (model)
				{
					case ImportUsersFeatureModel mImportFeature:
					{
						// Import users carry the SCIM token timestamp along with their two
						// sub-feature flags.
						mImportFeature.LastGenerated = entraModel.AzureAdTenantInfo.ScimSecretTokenHashLastGenerated;
						mImportFeature.ImportIntoAM.IsEnabled = entraModel.AzureAdTenantInfo.ImportUserObjects;
						mImportFeature.UseOrganizationStructure.IsEnabled = entraModel.AzureAdTenantInfo.UseOrganizationStructure;
						break;
					}
					case UserPortraitsFeatureModel mPortraitsFeature:
					{
						mPortraitsFeature.IsEnabled = entraModel.AzureAdTenantInfo.UserPortraits;
						break;
					}
					case UserPresenceFeatureModel mPresenceFeature:
					{
						mPresenceFeature.IsEnabled = entraModel.AzureAdTenantInfo.UserPresence;
						break;
					}
					case AutoRepliesFeatureModel mImportAutomaticRepliesFeature:
					{
						mImportAutomaticRepliesFeature.IsEnabled = entraModel.AzureAdTenantInfo.AutomaticReplies;
						break;
					}
					case CalendarFeatureModel mCalendarFeature:
					{
						mCalendarFeature.IsEnabled = entraModel.AzureAdTenantInfo.Calendar;
						break;
					}
					case ShiftsFeatureModel mShiftsFeature:
					{
						mShiftsFeature.IsEnabled = entraModel.AzureAdTenantInfo.Shifts;
						break;
					}
					case TeamsNotificationsFeatureModel mNotificationsFeature:
					{
						mNotificationsFeature.IsEnabled = !MissingRights(mNotificationsFeature);
						break;
					}
					case FilePickerFeatureModel mFilePickerFeature:
					{
						mFilePickerFeature.IsEnabled = entraModel.FilePickerEnabled;
						break;
					}
					case MicrosoftToDoFeatureModel mMicrosotToDoFeature:
					{
						mMicrosotToDoFeature.IsEnabled = entraModel.MicrosoftToDoEnabled;
						break;
					}
					case KnowledgesSharePointFeatureModel mKnSpFeature:
					{
						mKnSpFeature.IsEnabled = entraModel.KnowledgesFromSpEnabled;
						mKnSpFeature.StringParam = entraModel.KnowledgesFromSpPath;
						break;
					}
					case IndexKnowledgesSharePointFeatureModel mIndexKnSpFeature:
					{
						mIndexKnSpFeature.IsEnabled = entraModel.AzureAdTenantInfo.KnowledgeBaseSharepointIndex;
						// The index feature reuses the SharePoint knowledge path as the site to
						// check permissions for.
						mIndexKnSpFeature.StringParam = entraModel.KnowledgesFromSpPath;
						GetSharePointPermissions(mIndexKnSpFeature);
						break;
					}
					case IntuneFeatureModel intuneFeatureModel:
					{
						// Replaces the model with one built by the explicit-value overload, which
						// also computes EnabledOnDifferentTenant. C# does not allow a direct cast
						// from a concrete class to a type parameter, so the cast goes through
						// object.
						model = (TFeatureModel)(object)CreateFeatureModel<IntuneFeatureModel>(entraModel.AzureAdTenantInfo.Intune, entraModel.AzureAdTenantInfo.AzureTenantId, entraModel.AzureAdTenantInfo.id);
						break;
					}
					case M365LicenseImportModel m365LicenseImportModel:
					{
						model = (TFeatureModel)(object)CreateFeatureModel<M365LicenseImportModel>(entraModel.AzureAdTenantInfo.M365Licenses, entraModel.AzureAdTenantInfo.AzureTenantId, entraModel.AzureAdTenantInfo.id);
						break;
					}
					default:
					{
						break;
					}
				}

				// Teams notifications lock editing once they are enabled, which means all rights
				// are granted.
				if (model is not TeamsNotificationsFeatureModel)
				{
					if (model is IndexKnowledgesSharePointFeatureModel mIndexKnSpFeature)
					{
						// Indexing stays editable when SharePoint site access is granted, even if
						// app rights are missing. For example, MissingRights true with
						// AccessGranted true gives IsEditDisabled false.
						model.IsEditDisabled = MissingRights(model) && !mIndexKnSpFeature.SharePointPermissions.AccessGranted;
					}
					else
					{
						// Every other feature is locked while any required permission is missing.
						model.IsEditDisabled = MissingRights(model);
					}
				}
				else
				{
					model.IsEditDisabled = model.IsEnabled;
				}
			}

			return model;
		}

		/// <summary>
		/// Maps a column name to its feature type. Names without a case here, "ImportUsers" among
		/// them, return null. For id 0, GetSettingsById yields null, so the model carries no tenant
		/// data.
		/// </summary>
		public EntraFeatureModel CreateFeatureModel(int dbTenantId, string dbColumn)
		{
			EntraFeatureModel model = null;

			var entraModel = GetSettingsById(dbTenantId);
			switch (dbColumn)
			{
				case "UserPortraits":
				{
					model = CreateFeatureModel<UserPortraitsFeatureModel>(entraModel);
					break;
				}
				case "UserPresence":
				{
					model = CreateFeatureModel<UserPresenceFeatureModel>(entraModel);
					break;
				}
				case "AutomaticReplies":
				{
					model = CreateFeatureModel<AutoRepliesFeatureModel>(entraModel);
					break;
				}
				case "Calendar":
				{
					model = CreateFeatureModel<CalendarFeatureModel>(entraModel);
					break;
				}
				case "Shifts":
				{
					model = CreateFeatureModel<ShiftsFeatureModel>(entraModel);
					break;
				}
				case "TeamsNotifications":
				{
					model = CreateFeatureModel<TeamsNotificationsFeatureModel>(entraModel);
					break;
				}
				case "FilePicker":
				{
					model = CreateFeatureModel<FilePickerFeatureModel>(entraModel);
					break;
				}
				case "MicrosoftToDo":
				{
					model = CreateFeatureModel<MicrosoftToDoFeatureModel>(entraModel);
					break;
				}
				case "KnowledgesSharePoint":
				{
					model = CreateFeatureModel<KnowledgesSharePointFeatureModel>(entraModel);
					break;
				}
				case "KnowledgeBaseSharepointIndex":
				{
					model = CreateFeatureModel<IndexKnowledgesSharePointFeatureModel>(entraModel);
					break;
				}
				case "Intune":
				{
					model = CreateFeatureModel<IntuneFeatureModel>(entraModel);
					break;
				}
				case "M365Licenses":
				{
					model = CreateFeatureModel<M365LicenseImportModel>(entraModel);
					break;
				}
			}
			return model;
		}

		/// <summary>
		/// Returns null when the feature declares no application permissions; otherwise joins the
		/// sorted permission values with commas.
		/// </summary>
		public string GetApplicationPermissions(EntraFeatureModel model)
		{
			if (model.ApplicationPermissions == null)
			{
				return null;
			}
			return string.Join(", ", model.ApplicationPermissions.Values.Order());
		}

		/// <summary>
		/// Splits each delegated value at its last '/': "res/Perm.Read" gives resource "res" and
		/// name "Perm.Read". Values are ordered by resource, then by name, and only the names are
		/// output. A value without '/' or with '/' only at index 0 is kept whole with an empty
		/// resource, so it sorts first.
		/// </summary>
		public string GetDelegatedPermissions(EntraFeatureModel model)
		{
			if (model.DelegatedPermissions == null)
			{
				return null;
			}
			var permissions = model.DelegatedPermissions.Values.Select(value => {
				var index = value.LastIndexOf('/');
				if (index > 0)
				{
					return new { Name = value[(index + 1)..], ResourceUrl = value[..index] };
				}
				return new { Name = value, ResourceUrl = "" };
			}).OrderBy(p => p.ResourceUrl).ThenBy(p => p.Name).Select(p => p.Name);

			return string.Join(", ", permissions);
		}

		/// <summary>
		/// The MissingRights result is discarded here; the call exists to fill the cache on the
		/// model.
		/// </summary>
		public void InitSettings(EntraFeatureModel model, bool missingRights, bool consentLink)
		{
			if (missingRights)
			{
				MissingRights(model);
			}
			if (consentLink)
			{
				GetConsentLink(model);
			}
		}

		/// <summary>
		/// The result is cached in the nullable MissingRights, so only the first call queries the
		/// token service. Application permissions are checked first, and delegated ones only when
		/// all application roles are present. For example, three required roles with two among
		/// those assigned gives true. A feature that declares neither kind gives false.
		/// </summary>
		public bool MissingRights(EntraFeatureModel model)
		{
			if (model.MissingRights == null)
			{
				var isMissingRights = false;

				if (model.ApplicationPermissions != null)
				{
					// Needs model.TenantId set before the call; the CreateFeatureModel overloads
					// set it before any rights check.
					var assignedPermissions = _applicationTokenService.GetAssignedApplicationRoleIds(model.ApplicationType, model.TenantId);
					var grantedAppPermissionsCount = assignedPermissions.Count(r => model.ApplicationPermissions.ContainsKey(r));
					isMissingRights = grantedAppPermissionsCount < model.ApplicationPermissions.Count;
				}
				
				if (!isMissingRights && model.DelegatedPermissions != null)
				{
					var grantedPermissions = _applicationTokenService.GetGrantedDelegatedPermissions(model.ApplicationType, model.TenantId);
					var grantedDelPermissionsCount = grantedPermissions.Count(r => model.DelegatedPermissions.ContainsKey(r));
					isMissingRights = grantedDelPermissionsCount < model.DelegatedPermissions.Count;
				}

				model.MissingRights = isMissingRights;
			}
			return model.MissingRights.Value;
		}

		/// <summary>
		/// Builds the admin consent link with delegated scopes joined by spaces and a state of
		/// "DbTenantId:DbColumn", for example "7:Intune". It is set regardless of whether rights
		/// are missing.
		/// </summary>
		public void GetConsentLink(EntraFeatureModel model)
		{
			model.ConsentLink = AzureADHelper.GenerateAdminConsentLink(model.ApplicationType, model.TenantId,
				model.DelegatedPermissions != null ? string.Join(" ", model.DelegatedPermissions.Values) : null,
				$"{model.DbTenantId}:{model.DbColumn}");
		}

		/// <summary>
		/// An unavailable feature gets an empty permissions model without any SharePoint call.
		/// </summary>
		private void GetSharePointPermissions(IndexKnowledgesSharePointFeatureModel model)
		{
			if (!model.Available)
			{
				model.SharePointPermissions = new SharePointSitePermissionModel();
				return;
			}

			try
			{
				// Blocks on the async call. Any exception, including a missing tenant or path, is
				// swallowed and leaves an empty permissions model, so AccessGranted is read from
				// that default.
				model.SharePointPermissions = _knowledgeBaseService.GetSitePermissionModelAsync(model.TenantId, model.StringParam, CancellationToken.None).GetAwaiter().GetResult();
			}
			catch
			{
				model.SharePointPermissions = new SharePointSitePermissionModel();
			}
		}
		#endregion
	}
}

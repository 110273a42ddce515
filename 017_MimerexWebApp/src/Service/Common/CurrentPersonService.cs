/*
 * Resolves the signed-in person of the current HTTP request and answers questions about them: id,
 * database record, locale, named roles, node read rights and insider preview access. The id comes
 * from the request's claims principal through the authentication service, and 0 stands for "no
 * person". Person records and rights answers are cached per person id with short lifetimes. Code
 * that changes a person's data must remove the cached record, as UpdatePreferredLanguage does
 * through ClearCacheForCurrentPerson. Some methods read the PersonPrincipal and
 * CurrentUserSettings statics instead of the injected services.
 */
using Mimerex.API.Common;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Microsoft.AspNetCore.Http;
using System;
using System.Threading;
using System.Threading.Tasks;
namespace Mimerex.WebApp.Service.Common
{
	public class CurrentPersonService : ICurrentPersonService
	{
		private IHttpContextAccessor contextAccessor;

		private IAuthenticationService authenticationService;

		private IPersonRepository personRepository;

		private Mimerex.API.Common.Repository.Interfaces.IPersonRightsRepository personRightsRepository;

		private IDocumentFolderService documentFolderService;

		private Mimerex.API.Common.Repository.Interfaces.IPropertyRepository propertyRepository;

		private const int RightsCacheSecs = 10;

		public CurrentPersonService(IHttpContextAccessor contextAccessor, IAuthenticationService authenticationService, IPersonRepository personRepository, Mimerex.API.Common.Repository.Interfaces.IPersonRightsRepository personRightsRepository, IDocumentFolderService documentFolderService, Mimerex.API.Common.Repository.Interfaces.IPropertyRepository propertyRepository)
		{
			this.contextAccessor = contextAccessor;
			this.authenticationService = authenticationService;
			this.personRepository = personRepository;
			this.personRightsRepository = personRightsRepository;
			this.documentFolderService = documentFolderService;
			this.propertyRepository = propertyRepository;
		}

		public int GetCurrentPersonId()
		{
			// HttpContext is null outside a request, so a null user is passed on. A null parse
			// result becomes 0, which the other methods test with > 0 or <= 0.
			return authenticationService.ParsePersonIdFromClaimsPrincipal(contextAccessor.HttpContext?.User) ?? 0;
		}

		public IAuthenticationService.AuthenticationType? GetCurrentPersonAuthenticationType()
		{
			return authenticationService.ParseAuthenticationTypeFromClaimsPrincipal(contextAccessor.HttpContext?.User);
		}

		/// <summary>
		/// Builds the key shared by GetCurrentPerson and ClearCacheForCurrentPerson, e.g. person 42
		/// gives "Person_42". It is public static so other code can build the same key.
		/// </summary>
		public static string GetCacheIdForPerson(int personId)
		{
			return $"Person_{personId}";
		}

		public void ClearCacheForCurrentPerson()
		{
			int currentPersonId = GetCurrentPersonId();
			// Ids of 0 or below mean no signed-in person, so there is no cache entry to remove.
			if (currentPersonId > 0)
			{
				CacheUtil.RemoveItem(GetCacheIdForPerson(currentPersonId));
			}
		}

		public tPerson GetCurrentPerson()
		{
			int currentPersonId = GetCurrentPersonId();
			if (currentPersonId <= 0)
			{
				return null;
			}
			// tPerson.Get runs only on a cache miss, so callers may get a record loaded by an
			// earlier request for the same person id.
			return CacheUtil.GetOrCreateCachedItem(GetCacheIdForPerson(currentPersonId), () => tPerson.Get(currentPersonId), 2);
		}

		public int GetLocaleId()
		{
			// With no current person, the database default locale is returned.
			return GetCurrentPerson()?.LocaleId() ?? tLocale.GetDefaultDbLocaleId();
		}

		public bool IsInRole(string role)
		{
			int currentPersonId = GetCurrentPersonId();
			// Loads the person straight from tPerson.Get, not from the cache that GetCurrentPerson
			// uses. Role names match exactly, and any name not listed returns false. "Manager" and
			// "SectionManager" run the same Section role check.
			tPerson tPerson = tPerson.Get(currentPersonId);
			return role switch
			{
				"Administrator" => tPerson.IsAdmin(),
				"Manager" => PersonRights.IsAnySectionRoleMember(currentPersonId, PersonRights.SectionRoles.Section),
				"SWProfilesManager" => tPerson.HaveGlobalRole(Mimerex.API.Common.Model.Database.RoleBehavior.BehaviorId.EditSWProfiles, checkIsAdmin: true),
				"AssetAdministrator" => tPerson.HaveGlobalRole(Mimerex.API.Common.Model.Database.RoleBehavior.BehaviorId.AdministrateAssetManagement, checkIsAdmin: true),
				"AssetManager" => tPerson.HaveGlobalRole(Mimerex.API.Common.Model.Database.RoleBehavior.BehaviorId.ManageAssetCapacity, checkIsAdmin: true),
				"AssetReader" => tPerson.HaveGlobalRole(Mimerex.API.Common.Model.Database.RoleBehavior.BehaviorId.ReadAssetManagement, checkIsAdmin: true),
				"Accountant" => tPerson.HaveGlobalRole(Mimerex.API.Common.Model.Database.RoleBehavior.BehaviorId.Accountant, checkIsAdmin: true),
				"SectionAdmin" => tPerson.HaveGlobalRole(Mimerex.API.Common.Model.Database.RoleBehavior.BehaviorId.AdministrateAM, checkIsAdmin: true),
				"TeamManager" => tPerson.HaveGlobalRole(Mimerex.API.Common.Model.Database.RoleBehavior.BehaviorId.ManageSectionTeam, checkIsAdmin: true),
				"SectionManager" => PersonRights.IsAnySectionRoleMember(currentPersonId, PersonRights.SectionRoles.Section),
				"SectionMainSolver" => PersonRights.IsAnySectionRoleMember(currentPersonId, PersonRights.SectionRoles.MainSolver),
				"ExceptionalSolver" => PersonRights.IsAnySectionRoleMember(currentPersonId, PersonRights.SectionRoles.ExceptionalSolver),
				"SettingsManager" => tPerson.HaveGlobalRole(Mimerex.API.Common.Model.Database.RoleBehavior.BehaviorId.WebAppConfiguration, checkIsAdmin: true),
				"AnyAMRole" => tPerson.HaveAnyAMRole(),
				"SolverTeam" => tPerson.HaveAnySectionAnyRole(),
				"CustomApplicationsManager" => tPerson.IsCustomApplicationsManager(),
				"AssetRelationsManager" => tPerson.HaveGlobalRole(Mimerex.API.Common.Model.Database.RoleBehavior.BehaviorId.ManageAssetRelations, checkIsAdmin: true),
				"AssetRelationsReader" => tPerson.HaveGlobalRole(Mimerex.API.Common.Model.Database.RoleBehavior.BehaviorId.ReadAssetRelations, checkIsAdmin: true),
				"ContactManager" => tPerson.HaveGlobalRole(Mimerex.API.Common.Model.Database.RoleBehavior.BehaviorId.EditContacts, checkIsAdmin: true),
				"CanReadDocumentFolder" => documentFolderService.CanUserReadAnyDocumentFolder(),
				"CanReadLicenses" => tPerson.UserCanReadAnyLicenses(),
				"CanModifyLicenses" => tPerson.UserCanModifyAnyLicenses(),
				"SoftwareLicensesManager" => tPerson.HaveGlobalRole(Mimerex.API.Common.Model.Database.RoleBehavior.BehaviorId.AdministrateSoftwareLicenses, checkIsAdmin: true),
				"HwSwScanManager" => tPerson.HaveGlobalRole(Mimerex.API.Common.Model.Database.RoleBehavior.BehaviorId.AdministrateHwSwScanner, checkIsAdmin: true),
				"AttendanceAdmin" => tPerson.IsAttendanceAdmin(),
				"AttendanceUser" => tPerson.HaveGlobalRole(Mimerex.API.Common.Model.Database.RoleBehavior.BehaviorId.AttendanceEntryClient, checkIsAdmin: true),
				"TemplateAccessUser" => tPerson.UserCanModifyAnyTemplates(),
				_ => false,
			};
		}

		public void UpdatePreferredLanguage(int localeId)
		{
			// Removes the cached person record so the next GetCurrentPerson reloads it with the
			// new locale. The principal's details and the cached db-version check are then
			// refreshed as well.
			ClearCacheForCurrentPerson();
			personRepository.UpdatePreferredLanguage(localeId, PersonPrincipal.CurrentPersonId);
			PersonPrincipal.Current.LocalIdentity.RefreshPersonDetails();
			CacheUtil.RemoveItem(CacheIdUtils.CheckDbVersion());
			// Records that the first-login language choice has been made.
			CurrentUserSettings.FirstLoginSetupCompleted.Value = true;
		}

		public bool IsUserFirstLogin()
		{
			return !CurrentUserSettings.HasUserAnySettings();
		}

		/// <summary>
		/// Uses the browser's supported language only while the person still has the database
		/// default locale. For example, if both are the default, the LCID of the language name from
		/// the request is returned. Otherwise the person's own locale is kept. Any failure in
		/// resolving the name or building the CultureInfo, such as an unknown culture name, also
		/// returns the person's locale.
		/// </summary>
		public int GetDefaultLanguageOnFirstLogin(HttpContext httpContext)
		{
			int num = PersonPrincipal.CurrentPerson.LocaleId();
			int defaultDbLocaleId = tLocale.GetDefaultDbLocaleId();
			try
			{
                string supportedLanguageName = MimerexRequestCultureProvider.GetSupportedLanguageName(httpContext);
                int localeId = new System.Globalization.CultureInfo(supportedLanguageName).LCID;

                if (num == defaultDbLocaleId)
                {
                    return localeId;
                }
            }
			catch
			{
				return num;
			}
			return num;
		}

		public bool HaveNodeRights(int nodeId, tPerson.NodeRights rights)
		{
			return GetCurrentPerson().HaveNodeRights(nodeId, rights);
		}

		/// <summary>
		/// The answer is cached for 10 seconds per node and person, e.g. node 7 and person 42 give
		/// "HaveNodeReadRight:7:42". A change to rights can take up to that long to take effect.
		/// </summary>
		public bool HaveNodeReadRight(int nodeId)
		{
			int currentPersonId = GetCurrentPersonId();
			string key = $"HaveNodeReadRight:{nodeId}:{currentPersonId}";
			return CacheHelper.GetOrCreateWithLock(key, () => CheckNodeReadRight(nodeId), TimeSpan.FromSeconds(10.0), CacheUtil.SpecialCacheFlags.NoCompression);
		}

		public async Task<bool> HaveNodeReadRightAsync(int nodeId, CancellationToken cancellationToken)
		{
			int currentPersonId = GetCurrentPersonId();
			// Uses the same key format as HaveNodeReadRight, so sync and async callers share one
			// cached answer.
			string key = $"HaveNodeReadRight:{nodeId}:{currentPersonId}";
			bool result = await CacheHelper.GetOrCreateWithLockAsync(key, (CancellationToken ct) => CheckNodeReadRightAsync(nodeId, ct), TimeSpan.FromSeconds(10.0), CacheUtil.SpecialCacheFlags.NoCompression, cancellationToken);
			return result;
		}

		/// <summary>
		/// Checks the person's own Read right on the node first. If that fails, it falls back to
		/// the node linked to the person and asks the repository whether that link grants read
		/// access as user or manager. It expects a current person, since GetCurrentPerson returns
		/// null when there is none.
		/// </summary>
		private bool CheckNodeReadRight(int nodeId)
		{
			tPerson currentPerson = GetCurrentPerson();
			if (currentPerson.HaveNodeRights(nodeId, tPerson.NodeRights.Read))
			{
				return true;
			}
			NodePersonObject nodePerson = global::Mimerex.WebApp.Infrastructure.Person.GetNodePerson(currentPerson);
			return nodePerson != null && nodePerson.NodeId > 0 && personRightsRepository.CanReadNodeAsUserOrManager(nodeId, nodePerson.NodeId, currentPerson.iPersonId);
		}

		/// <summary>
		/// Follows the same logic as CheckNodeReadRight, but awaits the repository lookup and
		/// passes the cancellation token to it. It returns false when the person has no linked node
		/// with a positive id.
		/// </summary>
		private async Task<bool> CheckNodeReadRightAsync(int nodeId, CancellationToken cancellationToken)
		{
			tPerson currentPerson = GetCurrentPerson();
			if (currentPerson.HaveNodeRights(nodeId, tPerson.NodeRights.Read))
			{
				return true;
			}
			NodePersonObject personNode = global::Mimerex.WebApp.Infrastructure.Person.GetNodePerson(currentPerson);
			if (personNode != null && personNode.NodeId > 0)
			{
				bool flag = await personRightsRepository.CanReadNodeAsUserOrManagerAsync(nodeId, personNode.NodeId, currentPerson.iPersonId, cancellationToken);
				return flag;
			}
			return false;
		}

		public bool ShowEntraLogin()
		{
			// Asks the repository whether any user is set up for Entra sign-in, regardless of who
			// the current person is.
			return personRepository.HasUserWithEntra();
		}

		public bool HasInsiderPreviewEnabled()
		{
			tPerson person = GetCurrentPerson();
			string key = $"IsInsiderPreviewAvailable:{person.iPersonId}";
			// Both the global InsiderPreview property and the person's TicketInsider role must
			// hold. The combined answer is cached for 10 seconds per person id.
			return CacheHelper.GetOrCreateWithLock(key, () => propertyRepository.InsiderPreview.Value && person.HaveGlobalRole(Mimerex.API.Common.Model.Database.RoleBehavior.BehaviorId.TicketInsider, checkIsAdmin: false), TimeSpan.FromSeconds(10.0), CacheUtil.SpecialCacheFlags.NoCompression);
		}
	}
}

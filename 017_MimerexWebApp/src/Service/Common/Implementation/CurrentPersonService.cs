/*
 * Answers questions about the person behind the current HTTP request, taking their id and
 * authentication type from the request's claims principal through the authentication service. An
 * id of 0 or less means nobody is identified, and methods that need a person then return early or
 * return null. The person record is cached under a per-person key from GetCacheIdForPerson, and
 * ClearCacheForCurrentPerson removes that entry. IsInRole maps role names onto global role
 * behaviors, section-role membership or person helpers. Language methods handle first-login setup
 * and the choice of a default locale.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.Common;
using Mimerex.WebApp.Controllers.AM;
using Microsoft.AspNetCore.Http;
using System.Globalization;
using System.Security.Claims;


namespace Mimerex.WebApp.Service.Common.Implementation
{
  public class CurrentPersonService : ICurrentPersonService
  {
    private readonly IHttpContextAccessor contextAccessor;
    private readonly IAuthenticationService authenticationService;
    private readonly IPersonRepository personRepository;

    public CurrentPersonService(IHttpContextAccessor contextAccessor, IAuthenticationService authenticationService, IPersonRepository personRepository)
    {
      this.contextAccessor = contextAccessor;
      this.authenticationService = authenticationService;
      this.personRepository = personRepository;

    }

    public int GetCurrentPersonId()
    {
      // With no HttpContext, no user, or no id found in the claims, the null-coalescing turns the
      // result into 0, which the other methods treat as nobody being signed in.
      return (this.authenticationService.ParsePersonIdFromClaimsPrincipal(contextAccessor.HttpContext?.User) ?? 0);
    }

    public IAuthenticationService.AuthenticationType? GetCurrentPersonAuthenticationType()
    {
      return authenticationService.ParseAuthenticationTypeFromClaimsPrincipal(contextAccessor.HttpContext?.User);
    }

    /// <summary>
    /// GetCurrentPerson and ClearCacheForCurrentPerson both build their key here, so they hit the
    /// same entry; person 42 gives "Person_42".
    /// </summary>
    public static string GetCacheIdForPerson(int personId)
    {
      return string.Format("Person_{0}", personId);
    }

    public void ClearCacheForCurrentPerson()
    {
      int personId = GetCurrentPersonId();
      // There is no cache entry for an unidentified person, so there is nothing to remove.
      if(personId <= 0)
      {
        return;
      }
      CacheUtil.RemoveItem(GetCacheIdForPerson(personId));
    }


    public tPerson GetCurrentPerson()
    {
      int personId = GetCurrentPersonId();
      // Anonymous requests get null instead of a lookup of person 0.
      if (personId <= 0)
      {
        return null;
      }

      /* Cache is set to variation "Person_{ID}" to split cache between persons.
      */
      return CacheUtil.GetOrCreateCachedItem(GetCacheIdForPerson(personId), () => tPerson.Get(personId));
    }

    public bool IsInRole(string role)
    {
      int currentPersonId = GetCurrentPersonId();
      // This reads the person directly with tPerson.Get and skips the per-person cache that
      // GetCurrentPerson uses.
      tPerson person = tPerson.Get(currentPersonId);
      // Role names are matched exactly and are case-sensitive, and any name not listed falls
      // through to false. Some roles come from global behaviors on the person and others from
      // section-role membership looked up by id.
      switch (role)
      {
        case "Administrator":
          return person.IsAdmin();
        case "Manager":
          // Manager and SectionManager both test membership of AdmRole in any section, so they
          // always give the same answer.
          return PersonRights.IsAnySectionRoleMember(currentPersonId, PersonRights.SectionRoles.AdmRole);
        case "SWProfilesManager":
          return person.HaveGlobalRole(RoleBehavior.BehaviorId.AmSwProfileManager);
        case "AssetAdministrator":
          return person.HaveGlobalRole(RoleBehavior.BehaviorId.AmAdministrationRole);
        case "AssetManager":
          return person.HaveGlobalRole(RoleBehavior.BehaviorId.AmAssetManagerRole);
        case "AssetReader":
          return person.HaveGlobalRole(RoleBehavior.BehaviorId.AmAssetReaderRole);
        case "Accountant":
          return person.HaveGlobalRole(RoleBehavior.BehaviorId.AmAccountingRole);
        case "SectionAdmin":
          return person.HaveGlobalRole(RoleBehavior.BehaviorId.SectionsSectionsManager);
        case "TeamManager":
          return person.HaveGlobalRole(RoleBehavior.BehaviorId.SectionsTeamsManager);
        case "SectionManager":
          return PersonRights.IsAnySectionRoleMember(currentPersonId, PersonRights.SectionRoles.AdmRole);
        case "SectionMainSolver":
          return PersonRights.IsAnySectionRoleMember(currentPersonId, PersonRights.SectionRoles.RootRole);
        case "ExceptionalSolver":
          return PersonRights.IsAnySectionRoleMember(currentPersonId, PersonRights.SectionRoles.UnathorizedSolverRole);
        case "SettingsManager":
          return person.HaveGlobalRole(RoleBehavior.BehaviorId.WAThemeManagement);
        case "AnyAMRole":
          return person.HaveAnyAMRole();
        case "SolverTeam":
          return person.HaveAnySectionAnyRole();
        case "CustomApplicationsManager":
          return person.IsCustomApplicationsManager();
        case "AssetRelationsManager":
          return person.HaveGlobalRole(RoleBehavior.BehaviorId.AssetRelationsManager);
        case "AssetRelationsReader":
          return person.HaveGlobalRole(RoleBehavior.BehaviorId.AssetRelationsReader);
        case "ContactManager":
          return person.HaveGlobalRole(RoleBehavior.BehaviorId.AmContactManagerRole);
        case "CanReadDocumentFolder":
          // CanReadDocumentFolder and AttendanceAdmin are answered by static calls that take no
          // person argument.
          return AMDocumentsController.UserCanReadAnyDocumentFolder();
        case "CanReadLicenses":
          return person.UserCanReadAnyLicenses();
        case "CanModifyLicenses":
          return person.UserCanModifyAnyLicenses();
        case "SoftwareLicensesManager":
          return person.HaveGlobalRole(RoleBehavior.BehaviorId.AmUsagesLicenseManager);
        case "HwSwScanManager":
          return person.HaveGlobalRole(RoleBehavior.BehaviorId.AmHwSwScanManager);
        case "AttendanceAdmin":
          return tPerson.IsAttendanceAdmin();
        case "AttendanceUser":
          return person.HaveGlobalRole(RoleBehavior.BehaviorId.AttendanceUser);
        case "TemplateAccessUser":
          return person.UserCanModifyAnyTemplates();
      }
      return false;
    }

    public void UpdatePreferredLanguage(int localeId)
    {
      // The cached person entry is dropped first, so a later GetCurrentPerson loads the record
      // again instead of returning the copy with the old locale.
      this.ClearCacheForCurrentPerson();
      personRepository.UpdatePreferredLanguage(localeId, PersonPrincipal.CurrentPersonId);
      PersonPrincipal.Current.LocalIdentity.RefreshPersonDetails();
      // The entry keyed by CacheIdUtils.CheckDbVersion() is also removed, and the flag set next
      // records first-login setup as completed.
      CacheUtil.RemoveItem(CacheIdUtils.CheckDbVersion());
      CurrentUserSettings.FirstLoginSetupCompleted.Value = true;
    }

    public bool IsUserFirstLogin()
    {
      // A user with no stored settings at all counts as logging in for the first time.
      return !CurrentUserSettings.HasUserAnySettings();
    }

    public int GetDefaultLanguageOnFirstLogin(HttpContext httpContext)
    {
      var currentlySetLocaleId = PersonPrincipal.CurrentPerson.LocaleId();
      var dbLocaleId = tLocale.GetDefaultDbLocaleId();
      try
      { 
        // The language resolved from the request is used only while the person's locale still
        // equals the database default. Otherwise the person's own locale is kept, and it is also
        // kept when building the CultureInfo throws, for example on a name that is not a valid
        // culture. For a person on the default locale whose request resolves to a supported
        // language, this returns that culture's LCID.
        var shouldDefaultLanguageId = new CultureInfo(MimerexRequestCultureProvider.GetSupportedLanguageName(httpContext)).LCID;
        if (currentlySetLocaleId == dbLocaleId)
        {
          return shouldDefaultLanguageId;
        }
      }
      catch { return currentlySetLocaleId; }
      return currentlySetLocaleId;
    }
  }
}

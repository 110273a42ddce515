/*
 * Holds the person endpoints for the current user's own data and preferences, plus a few lookups
 * by id. Password change checks the old password, then the match of the two new entries, then the
 * password rules. Settings backup works on ProfileValue rows split by the Backup flag: backup
 * copies the live rows over the backup rows, restore does the reverse, and default deletes the
 * live rows. Layout sizes and flags go into CurrentUserSettings, and each of those small POSTs
 * answers JSON 1. The installer download fetches a base64 file from the REST API, and the
 * first-login page builds the language picker posted to OnUserFirstLogin.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Mime;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.Common.Person.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;
using Mimerex.WebApp.ViewModels.Common;
using Mimerex.WebApp.Mappers.Common;
using Mimerex.API.Common;
using Mimerex.PortalLibs;
using Mimerex.API.Utils;

namespace Mimerex.WebApp.Controllers.Common
{
    public partial class PersonController : Infrastructure.Controller
    {
        // GET: /Person/GetSharedAccount/personId
        public JsonResult GetSharedAccount(int id)
        {
            // A missing person becomes 404. An existing person who is not shared returns JSON null
            // instead of the model.
            tPerson person = tPerson.Get(id);
            SharedPersonModel model;
            if (person != null)
            {
                model = new SharedPersonModel(person);
                if (model == null)
                {
                    throw new CustomHttpException(HttpStatusCode.NotFound);
                }
            }
            else
            {
                throw new CustomHttpException(HttpStatusCode.NotFound);
            }
            return Json(person.bPersonShared ? model : null);
        }

        // GET: /Person/GetPersonContacts/personId
        public JsonResult GetPersonContacts(int id)
        {
            tPerson person;
            // An id of 0 or below yields a blank person, so callers get a contacts object with
            // empty fields rather than a 404. Only a positive id that is not found gives 404.
            if (id > 0)
                person = tPerson.Get(id);
            else
                person = new tPerson();

            if (person == null)
            {
                throw new CustomHttpException(HttpStatusCode.NotFound);
            }

            UserContactsModel contactsModel = new UserContactsModel();
            {
                contactsModel.sPerson = person.sPerson;
                contactsModel.sPersonEmail = person.sPersonEmail;
                contactsModel.Email2 = person.Email2;
                contactsModel.sPersonPhone = person.sPersonPhone;
                contactsModel.Phone2 = person.Phone2;
                contactsModel.sPersonMobile = person.sPersonMobile;
                contactsModel.sPersonOffice = person.sPersonOffice;
                contactsModel.sPersonDepartment = person.sPersonDepartment;
                contactsModel.sPersonWorkPosition = person.sPersonWorkPosition;
                contactsModel.mPersonContact = person.mPersonContact;
                // A person without an account gets an empty company name instead of null.
                contactsModel.sPersonCompany = person.Account?.sAccount ?? "";
                contactsModel.bPersonShared = person.bPersonShared;
                contactsModel.liAccountId = person.liAccountId;
            };

            return Json(contactsModel);
        }


        // GET: /Person/ChangePassword
        public ActionResult ChangePassword()
        {
            ChangePasswordModel model = new ChangePasswordModel();

            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave);

            // The check runs after navigation is set but before the view is returned, so users
            // with IsFromAd set never see the form.
            if (model.IsFromAd)
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Resources.Localization.AccessDenied));
            }

            ViewBag.HelpUrl = Help.GetUrl("ui/settings/password");

            return View(model);
        }

        // POST: /Person/ChangePassword
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ChangePassword(ChangePasswordModel model)
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/settings/password");

            // A missing field becomes an empty string, so CheckPassword always receives a string.
            if (model.CurrentPassword == null)
            {
                model.CurrentPassword = "";
            }

            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave);

            using (var connectionScope = ConnectionScope.Get())
            {
                // The current password is checked first and inside a connection scope. A wrong
                // password stops here with a field error, before the new passwords are looked at.
                if (!WebPerson.CheckPassword(PersonPrincipal.CurrentPersonId, model.CurrentPassword, connectionScope.LegacyConnection, connectionScope.LegacyTransaction))
                {
                    ModelState.AddModelError("CurrentPassword", Resources.Localization.IncorrectPassword + ".");
                    return View(model);
                }
            }

            // check matching new passwords
            if (model.NewPassword != model.NewPasswordAgain)
            {
                ModelState.AddModelError("NewPasswordAgain", Resources.Localization.PasswordMismatch + ".");
                return View(model);
            }

            if (model.NewPassword == null)
                model.NewPassword = "";

            if (model.NewPasswordAgain == null)
                model.NewPasswordAgain = "";

            // ModelState is passed in, and a false result returns the view as it stands.
            if (!PersonPrincipal.ValidateNewPassword(ModelState, PersonPrincipal.CurrentPersonId, model.NewPassword))
            {
                return View(model);
            }

            PersonPrincipal.ChangePassword(PersonPrincipal.CurrentPersonId, model.NewPassword);

            return RedirectToAction("Settings", "Person");
        }

        // GET: /Person/SettingsBackup
        public ActionResult SettingsBackup()
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/settings/settings-backup");

            return View(new SettingsBackupSitesModel());
        }

        // GET: /Person/CreateBackup
        public ActionResult CreateBackup()
        {
            // Rows with Backup = 0 are the live settings and rows with Backup = 1 are their saved
            // copy. Both statements share the scope's transaction.
            using (var connectionScope = ConnectionScope.Get())
            {
                //remove backup settings
                connectionScope.Connection.Execute("DELETE ProfileValue WHERE PersonId = @personId AND [Backup] = 1",
                                                   new { personId = PersonPrincipal.CurrentPersonId },
                                                   connectionScope.Transaction);

                //create new backup settings
                connectionScope.Connection.Execute(@"insert into ProfileValue
                        select PersonId, ValueName, StringValue, IntValue, 1 
                        from ProfileValue where PersonId = @personId and [Backup] = 0",
                                                   new { personId = PersonPrincipal.CurrentPersonId },
                                                   connectionScope.Transaction);
            }

            return Json(Resources.Localization.BackupCreated);
        }

        // GET: /Person/RestoreBackup
        public ActionResult RestoreBackup()
        {
            // This mirrors CreateBackup. The live rows are deleted, then the backup rows are
            // copied back with the flag set to 0, and the backup rows stay in place.
            using (var connectionScope = ConnectionScope.Get())
            {
                //remove current settings
                connectionScope.Connection.Execute("DELETE ProfileValue WHERE PersonId = @personId AND [Backup] = 0",
                                                   new { personId = PersonPrincipal.CurrentPersonId },
                                                   connectionScope.Transaction);

                //restore backup settings
                connectionScope.Connection.Execute(@"insert into ProfileValue
                        select PersonId, ValueName, StringValue, IntValue, 0 
                        from ProfileValue where PersonId = @personId and [Backup] = 1",
                                                   new { personId = PersonPrincipal.CurrentPersonId },
                                                   connectionScope.Transaction);
            }

            // The cached answer on whether the user has any settings is dropped, so it is
            // recomputed from the restored rows.
            CacheUtil.RemoveItem(CacheIdUtils.HasUserAnySettings());

            return Json(Resources.Localization.BackupRestored);
        }

        // GET: /Person/RestoreDefault
        public ActionResult RestoreDefault()
        {
            using (var connectionScope = ConnectionScope.Get())
            {
                //remove current settings
                connectionScope.Connection.Execute("DELETE ProfileValue WHERE PersonId = @personId AND [Backup] = 0",
                                                   new { personId = PersonPrincipal.CurrentPersonId },
                                                   connectionScope.Transaction);
            }

            return Json(Resources.Localization.DefaultRestored);
        }

        // POST: /Person/SaveContactDetails
        [HttpPost]
        public ActionResult SaveContactDetails(UserContactsModel Contacts)
        {
            // The posted contacts are only put into the cache under the current-user key, with 120
            // passed as the lifetime. Nothing is written to the database here.
            CacheUtil.UpdateOrCreateItem(CacheIdUtils.UserContactDetails(), Contacts, 120);
            return Json(1);
        }

        //  GET: /Person/SetOutOfOffice
        public ActionResult SetOutOfOffice(int personId)
        {
            OutOfOfficeModel outOfOfficeInfo = personAbsenceService.GetOutOfOfficeModel(personId);

            ViewBag.HelpUrl = Help.GetUrl("ui/administration/users/detail/outofoffice");

            return PartialView("_SetOutOfOffice", outOfOfficeInfo);
        }

        /// <summary>
        /// POST: /Person/SetOutOfOffice
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<ActionResult> SetOutOfOfficeAsync(OutOfOfficeModel model, CancellationToken cancellationToken)
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/users/detail/outofoffice");
            try
            {
                // An end date without a start date is refused. A start with no end passes both
                // checks.
                if (model.OutOfOfficeSince_Delegate is null && model.OutOfOfficeUntil_Delegate is not null)
                {
                    ModelState.AddModelError(nameof(OutOfOfficeModel.OutOfOfficeSince_Delegate), Resources.Localization.EnterOutOfOfficeStart);
                    return PartialView("_SetOutOfOffice", model);
                }

                // For example, a start on the 10th and an end on the 5th fail with the interval
                // error. Equal start and end pass.
                if (model.OutOfOfficeSince_Delegate is not null && model.OutOfOfficeUntil_Delegate is not null
                    && model.OutOfOfficeSince_Delegate > model.OutOfOfficeUntil_Delegate)
                {
                    ModelState.AddModelError(nameof(OutOfOfficeModel.OutOfOfficeSince_Delegate), Resources.Localization.OutOfOfficeIntervalError);
                    return PartialView("_SetOutOfOffice", model);
                }

                await personAbsenceService.SetOutOfOfficeAsync(model, cancellationToken);

                // The response has no body, so this header tells the client to fire its
                // closeModalAfterSave event.
                Response.Headers.Append("HX-Trigger", "closeModalAfterSave");

                return NoContent();
            }
            catch (Exception ex)
            {
                ModelState.AddModelError("", ex.Message);
                return PartialView("_SetOutOfOffice", model);
            }
        }

        /// <summary>
        /// GET: /Person/IsSectionSolverTeam
        /// </summary>
        /// <returns>Json</returns>
        public ActionResult IsSectionSolverTeam(int sectionId)
        {
            // The flags are joined with a bitwise OR, so holding any one of the three section
            // roles makes IsTeam true.
            var isTeam = tPerson.HaveSectionAnyRole(tPerson.TicketRoles.SectionSolver |
                                                    tPerson.TicketRoles.SectionOperator |
                                                    tPerson.TicketRoles.SectionManager,
                                                    PersonPrincipal.CurrentPersonId, sectionId);
            return Json(new
            {
                IsTeam = isTeam
            });
        }


        /// <summary>
        /// POST: /Person/SetTicketDetailGridWidth
        /// </summary>
        [HttpPost]
        public ActionResult SetTicketDetailGridWidth(string width)
        {
            // The string is stored as sent, with no parsing or range check. This and the similar
            // setters below all answer JSON 1.
            CurrentUserSettings.TicketDetailGridWidth.Value = width;
            return Json(1);
        }

        /// <summary>
        /// POST: /Person/SetTicketDetailHeight
        /// </summary>
        [HttpPost]
        public ActionResult SetTicketDetailHeight(string height)
        {
            CurrentUserSettings.TicketDetailHeight.Value = height;
            return Json(1);
        }

        /// <summary>
        /// POST: /Person/SetTicketDetailTilesWidth
        /// </summary>
        [HttpPost]
        public ActionResult SetTicketDetailTilesWidth(string width)
        {
            CurrentUserSettings.TicketDetailTilesWidth.Value = width;
            return Json(1);
        }

        /// <summary>
        /// POST: /Person/SetObjectDetailGridWidth
        /// </summary>
        [HttpPost]
        public ActionResult SetObjectDetailGridWidth(string width)
        {
            CurrentUserSettings.ObjectDetailGridWidth.Value = width;
            return Json(1);
        }

        /// <summary>
        /// POST: /Person/SetObjectDetailTreeWidth
        /// </summary>
        [HttpPost]
        public ActionResult SetObjectDetailTreeWidth(string width)
        {
            CurrentUserSettings.ObjectDetailTreeWidth.Value = width;
            return Json(1);
        }

        /// <summary>
        /// POST: /Person/SetSoftwareDetailGridWidth
        /// </summary>
        [HttpPost]
        public ActionResult SetSoftwareDetailGridWidth(string width)
        {
            CurrentUserSettings.SoftwareDetailGridWidth.Value = width;
            return Json(1);
        }

        /// <summary>
        /// POST: /Person/ToggleTileViewsVisibility
        /// </summary>
        [HttpPost]
        public async Task<ActionResult> ToggleTileViewsVisibilityAsync(bool isVisible, CancellationToken cancellationToken)
        {
            // The setting is written before the cancellation check, so a cancelled request still
            // saves the new value and then throws.
            CurrentUserSettings.TileViewsVisibility.Value = isVisible;
            cancellationToken.ThrowIfCancellationRequested();
            return await Task.FromResult(Json(1));
        }


        /// <summary>
        /// POST: /Person/SetWelcomePageVersion
        /// </summary>
        [HttpPost]
        public ActionResult SetWelcomePageVersion()
        {
            // The first three characters of the database version are cached under "DbVersion" for
            // 12 hours. A version string shorter than three characters throws here.
            CurrentUserSettings.NewFeaturesInfoLastVersion.Value = CacheUtil.GetOrCreateCachedItem("DbVersion",
                                                                   () => dbRepository.Get().Version[..3],
                                                                   TimeSpan.FromHours(12));
            // The JSON result of this call is discarded; it runs only so the version-check cache
            // entry is also reset.
            UpdateCacheWelcomePage();
            return Json(1);
        }

        [HttpPost]
        public ActionResult UpdateCacheWelcomePage()
        {
            // Stores false under the version-check key for one day.
            CacheUtil.UpdateOrCreateItem(CacheIdUtils.CheckDbVersion(), false, TimeSpan.FromDays(1));
            return Json(1);
        }

        public JsonResult IsTicketRequesterAuthority(int personId)
        {
            var isRequesterAuthority = tPerson.IsPersonTicketRequesterAuthority(personId);
            return Json(new { IsRequesterAuthority = isRequesterAuthority });
        }

        /// <summary>
        /// GET: /Person/InstallApplication
        /// </summary>
        public ActionResult InstallApplication()
        {
            InstallApplicationModel model = new InstallApplicationModel();

            ViewBag.HelpUrl = Help.GetUrl("ui/settings/install-applications");

            return View(model);
        }

        /// <summary>
        /// GET: /Person/GetApplication
        /// </summary>
        public async Task<ActionResult> GetApplicationAsync(string appName, CancellationToken cancellationToken)
        {
            byte[] bytes = null;
            string fileName = string.Empty;

            // Only this exact, case-sensitive name is handled. Any other name leaves bytes null
            // and ends at the final MsiInstallerNotFound exception.
            if (appName.Equals("MimerexAssetAgent"))
            {
                var restApiUrl = DbProperty.RestApiUrl;

                if (restApiUrl?.Length > 0)
                {
                    // This replacement of WinAuth and removing white spaces before and after should not be necessary.
                    // According to the specification, the ApiVersionRoutePrefix and RestApiUrl properties should
                    // contain URLs without WinAuth. This is reserve only.
                    restApiUrl = Regex.Replace(restApiUrl, "WinAuth", "", RegexOptions.IgnoreCase).Trim();
                    // A trailing slash is added only when missing, so a base ending in api or api/
                    // both become api/v1/agent/installer.
                    if (!restApiUrl.EndsWith('/')) restApiUrl += "/";
                    restApiUrl += "v1/agent/installer";

                    using var httpClient = httpClientFactory.CreateClient();
                    var response = await httpClient.GetAsync(restApiUrl, cancellationToken);
                    if (response.IsSuccessStatusCode)
                    {
                        // The reply is expected to be a JSON object whose name field holds the
                        // file name and whose contentBytes field holds base64 text.
                        var result = JObject.Parse(await response.Content.ReadAsStringAsync(cancellationToken));

                        fileName = result["name"].ToObject<string>();
                        var fileContent = result["contentBytes"].ToObject<string>();
                        // An empty or null content string leaves bytes null, which also leads to
                        // the MsiInstallerNotFound exception below.
                        if (fileContent?.Length > 0)
                        {
                            bytes = Convert.FromBase64String(fileContent);
                        }
                    }
                    else
                    {
                        // The message includes the URL that was called and the numeric status
                        // code.
                        throw new CustomHttpException(HttpStatusCode.InternalServerError,
                            $"Used REST API URL: {restApiUrl}, returned status code: {(int)response.StatusCode}, reason phrase: {response.ReasonPhrase}");
                    }
                }
                else
                {
                    throw new CustomHttpException(HttpStatusCode.InternalServerError, Resources.Localization.RestApiUrlNotFound);
                }
            }

            if (bytes is not null)
            {
                // Inline = false makes the header an attachment with the given file name, so the
                // browser downloads the file instead of displaying it.
                var contentDisposition = new ContentDisposition
                {
                    FileName = fileName,
                    Inline = false
                };
                Response.Headers.Append("Content-Disposition", contentDisposition.ToString());
                return new FileContentResult(bytes, MediaTypeNames.Application.Octet);
            }

            throw new CustomHttpException(HttpStatusCode.InternalServerError, string.Format(Resources.Localization.MsiInstallerNotFound, appName));
        }

        /// <summary>
        /// On user first login
        /// </summary>
        /// <param name="returnUrl">Returning after successful redirect if present, otherwise redirect to "/"</param>
        public ActionResult OnUserFirstLogin(string returnUrl = "")
        {
            // The setup page is shown only when the first-login setting is on and this is the
            // user's first login. Otherwise the return URL goes straight to Account.
            if (!DbProperty.WebApp_OnUserFirstLogin_RequireSetup || !currentPersonService.IsUserFirstLogin())
            {
                return RedirectToAction("RedirectByReturnUrl", "Account", new { returnUrl });
            }

            this.ViewBag.ReturnUrl = returnUrl;
            ViewBag.HelpUrl = Help.GetUrl("ui/settings/on-user-first-login");

            // The default language comes from the current request, and the list offers only
            // enabled languages.
            var defaultLanguageId = currentPersonService.GetDefaultLanguageOnFirstLogin(httpContextAccessor.HttpContext);
            var supportedLanguageNames = LocaleMapper.ToLocaleItemViewModelList(localeService.GetEnabledLanguageNames());

            var viewModel = new UserFirstLoginViewModel(DbProperty.WebApp_HomePage_BackgroundImageDocumentId, defaultLanguageId, supportedLanguageNames);


            // The view is given by full path because it lives outside this controller's view
            // folder. Its form posts to the OnUserFirstLogin POST action, which saves the chosen
            // language.
            return View("/Views/UserFirstLogin/Index.cshtml", viewModel);
        }
    }
}

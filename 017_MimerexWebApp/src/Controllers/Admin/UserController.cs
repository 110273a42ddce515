/*
 * Serves the administration pages for person accounts. It shows an account's detail, edits and
 * creates accounts (including application accounts), removes or recovers them, hides or shows
 * them, and sets a person's profile and password. It also answers JSON suggestion lookups for
 * person pickers. Most actions that change or open a specific account first refuse with 403 when
 * the target is an admin and the current person is not. Every full page puts its navigation
 * commands, built by the injected commands wrapper service, into ViewBag.Navigation. The edit POST
 * gathers every validation problem into ModelState and an isError flag, and it saves only when
 * nothing failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Microsoft.AspNetCore.Mvc;
using System.Collections;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Users;
using Mimerex.WebApp.Resources;
using Mimerex.API;
using Mimerex.API.SD;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.Common;
using Mimerex.WebApp.ViewModels.Admin;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Mappers.Common;

namespace Mimerex.WebApp.Controllers.Admin
{
    /// <summary>
    /// Access rule for every action in the class. Actions marked OverrideAuthorization declare
    /// their own AccessAuthorize instead: Create adds HideInSaaS, and both SetPassword actions also
    /// admit TeamManager.
    /// </summary>
    [AccessAuthorize(
        Roles = "Administrator, SettingsManager, ContactManager",
        RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM
    )]
    public class UserController : Mimerex.WebApp.Infrastructure.Controller
    {
		/// <summary>
		/// Only used to build the command bar that each full page puts into ViewBag.Navigation.
		/// </summary>
		private readonly ICommandsWrapperService commandsWrapperService;

		#region Constructor
		/// <summary>
		/// The base controller receives the "users" key and the Admin application id.
		/// </summary>
		public UserController(ICommandsWrapperService commandsWrapperService)
            : base("users", AppIds.Admin)
        {
			this.commandsWrapperService = commandsWrapperService;
        }
		#endregion

		#region Actions
		/// <summary>
		/// Shows the edit form for an existing person, built from the stored person through
		/// PersonMapper.
		/// </summary>
		public ActionResult Edit(int id)
        {
            // A non-admin may not open an admin's account: the request ends with a 403
            // CustomHttpException before anything is loaded.
            if (PersonRights.IsAdmin(id) && !PersonPrincipal.CurrentPerson.IsAdmin())
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, Localization.AccessDenied);
            }

            EditUserModel editUserModel = EditUserModel.GetPerson(id);
			ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.buttonLabel = Localization.Ok;
			ViewBag.HelpUrl = Help.GetUrl("ui/administration/users/detail/edit");

            var viewModel = PersonMapper.ToEditUserViewModel(editUserModel);
            // Application accounts cannot change their account type while SaaS settings are
            // hidden. The POST action restores App to true for this flag when it re-renders after
            // an error.
            if (viewModel.App && DbProperty.SaaS_HideSettings)
            {
                viewModel.AppAccountChoiceDisabled = true;
            }

            return View(viewModel);
        }

		/// <summary>
		/// Handles both new (iPersonId 0) and existing persons. Errors accumulate in ModelState and
		/// isError, and tPerson.CreateOrUpdate runs only if none were found. On failure the edit
		/// view is shown again; on success the browser is redirected.
		/// </summary>
		[HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(EditUserViewModel model, bool isPopup)
        {
            // The same admin guard as the GET action, checked again because the posted id can
            // differ from the one that was shown.
            if (PersonRights.IsAdmin(model.iPersonId) && !PersonPrincipal.CurrentPerson.IsAdmin())
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, Localization.AccessDenied);
            }

            // Set by the field checks, the custom column checks and the caught exceptions. It is
            // tested once, after saving was attempted.
            bool isError = false;

            CustomColumns customCols = model.customCols;

			// With ?. a null string gives a null length, and null > 255 is false, so null passes
			// the length check. For sPerson the else-branch then reports it as missing. A
			// 256-character name gets StringMaxLength formatted with an empty first argument and
			// 255.
			if (model.sPerson?.Length > 255)
            {
                ModelState.AddModelError("sPerson", string.Format(Localization.StringMaxLength, String.Empty, 255));
            }
            else if (string.IsNullOrEmpty(model.sPerson))
            {
                ModelState.AddModelError("sPerson", Localization.FillInThisField);
            }

            // The remaining text fields are optional: each is only capped at 255 characters, and
            // null or empty passes.
            if (model.sPersonLogin?.Length > 255)
            {
                ModelState.AddModelError("sPersonLogin", string.Format(Localization.StringMaxLength, String.Empty, 255));
            }

            if (model.sPersonMobile?.Length > 255)
            {
                ModelState.AddModelError("sPersonMobile", string.Format(Localization.StringMaxLength, String.Empty, 255));
            }

            if (model.sPersonEmail?.Length > 255)
            {
                ModelState.AddModelError("sPersonEmail", string.Format(Localization.StringMaxLength, String.Empty, 255));
            }

			if (model.Email2?.Length > 255)
            {
                ModelState.AddModelError("Email2", string.Format(Localization.StringMaxLength, String.Empty, 255));
            }

			if (model.sPersonPhone?.Length > 255)
            {
                ModelState.AddModelError("sPersonPhone", string.Format(Localization.StringMaxLength, String.Empty, 255));
            }

			if (model.Phone2?.Length > 255)
            {
                ModelState.AddModelError("Phone2", string.Format(Localization.StringMaxLength, String.Empty, 255));
            }

			if (model.mPersonContact?.Length > 255)
            {
                ModelState.AddModelError("mPersonContact", string.Format(Localization.StringMaxLength, String.Empty, 255));
            }

            if (model.Organization?.Length > 255)
            {
                ModelState.AddModelError("Organization", string.Format(Localization.StringMaxLength, String.Empty, 255));
            }

            if (model.sPersonDepartment?.Length > 255)
            {
                ModelState.AddModelError("sPersonDepartment", string.Format(Localization.StringMaxLength, String.Empty, 255));
            }

            if (model.sPersonWorkPosition?.Length > 255)
            {
                ModelState.AddModelError("sPersonWorkPosition", string.Format(Localization.StringMaxLength, String.Empty, 255));
            }

            if (model.sPersonOffice?.Length > 255)
            {
                ModelState.AddModelError("sPersonOffice", string.Format(Localization.StringMaxLength, String.Empty, 255));
            }

            if (model.sPersonPersonalNumber?.Length > 255)
            {
                ModelState.AddModelError("sPersonPersonalNumber", string.Format(Localization.StringMaxLength, String.Empty, 255));
            }

			// Captures the field errors found so far. Custom column errors added below set isError
			// on their own.
			if (!ModelState.IsValid)
            {
                isError = true;
            }

            // The time zone list's default entry posts a blank, stored as null so that the person
            // takes the default time zone (a blank would be taken for a zone's id).
            if (string.IsNullOrWhiteSpace(model.TimeZone))
            {
                model.TimeZone = null;
            }

            if (model.iPersonId == 0)	// Nový osobní účet
            {
                model.customCols.New = true;
            }

            model.customCols.Values = null;
            IEnumerable<ColumnValue> tmp = model.customCols.Values;
            // validate while still building the object to be able to dynamically  alert user
            model.customCols.ValidateValues(ControllerContext.HttpContext, "customCols");
            // InvalidFormat is read as semicolon-separated pairs, and only the first item of each
            // pair (even index) is used as a field name. The bound Length - 1 skips a trailing
            // unpaired item. For "colA;x;colB_Suggest;y" errors go on colA and colB.
            if (!String.IsNullOrEmpty(model.customCols.InvalidFormat))
            {
                string[] tmpArray = model.customCols.InvalidFormat.Split(';');

                for (int i = 0; i < tmpArray.Length - 1; i += 2)
                {
                    string colName = tmpArray[i];
                    // The suggest input's key is mapped back to its column field by cutting
                    // "_Suggest"-length characters from the end. For example, "Dept_Suggest"
                    // becomes "Dept".
                    if (tmpArray[i].Contains("_Suggest"))
                        colName = tmpArray[i].Substring(0, tmpArray[i].Length - "_Suggest".Length);

                    ModelState.AddModelError(colName, Localization.InvalidValue);
                }
                isError = true;
                // Besides the per-column errors, one model-level InvalidFormat message is added.
                ModelState.AddModelError("", Localization.InvalidFormat);
            }

            try
            {
                // Values are fetched even when errors already exist, so the re-rendered form keeps
                // the custom column entries; only the save is skipped.
                model.customCols.FetchValues(ControllerContext.HttpContext, "customCols", ModelState);
                if (!isError)
                {
                    tPerson.CreateOrUpdate(model);
                }
            }
            catch (FormatException fex)
            {
                // A FormatException carrying CustomColumns.ModelErrorException adds no new message
                // here, only marks the error. Any other FormatException shows its message as a
                // model-level error.
                if (fex.Message.Equals(CustomColumns.ModelErrorException))
                {
                    customCols = model.customCols;
                    isError = true;
                }
                else
                {
                    ModelState.AddModelError(String.Empty, fex.Message);
                    isError = true;
                }
            }
            catch (ValidationInExecuteException vtex)
            {
                this.ModelState.AddModelError(String.Empty, vtex.Message);
                isError = true;
            }
            catch (ValidationException vex)
            {
                this.ModelState.AddModelError(String.Empty, vex.Message);
                isError = true;
            }

            // The re-render names the view by full path and picks heading and help page by whether
            // the person is new (iPersonId 0).
            if (isError)
            {
                if (model.iPersonId == 0)
                {
                    ViewBag.Heading = Localization.NewUser;
					ViewBag.HelpUrl = Help.GetUrl("ui/administration/users/create-user");
                }
                else
                {
                    ViewBag.Heading = Localization.UserSettings;
					ViewBag.HelpUrl = Help.GetUrl("ui/administration/users/detail/edit");
                }

                // Keeps a locked application account marked as App when the form comes back,
                // matching how the GET action and CreateApplicationAccount lock the choice.
                if (model.AppAccountChoiceDisabled)
                {
                    model.App = true;
                }

                ViewBag.NoNav = true;
                ViewBag.buttonLabel = Localization.Ok;
                ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
                ViewBag.isPopup = isPopup;
                
                return View("~/Views/User/Edit.cshtml", model);
            }

            // Popup edits end on the PopupEmpty page with type "user"; otherwise the person's
            // detail page opens.
            if (isPopup)
            {
                return RedirectToAction("Index", "PopupEmpty", new { id = model.iPersonId, type = "user" });
            }

            return RedirectToAction("Index", "User", new { id = model.iPersonId });
        }

        /// <summary>
        /// Shows a person's detail page with the commands that fit the person's state.
        /// </summary>
        public ActionResult Index(int id)
		{
			UserDetailsModel user = UserDetailsModel.Get(id);
			// The command bar gets the person's state as one comma-joined string, in this order:
			// bHidden, dPersonRemoved, PersonBehaviorId, sPerson, CanSetPassword().
			string settings = user.bHidden.ToString() + ',' + user.dPersonRemoved.ToString() + ',' + user.PersonBehaviorId.ToString() + ',' + user.sPerson + ',' + user.CanSetPassword().ToString();
			ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.UserIndex, id, settings);
			ViewBag.HelpUrl = Help.GetUrl("ui/administration/users/detail");

			return View("~/Views/User/Detail.cshtml", user);
		}

		/// <summary>
		/// removeUser picks removal or recovery. isDetail sends the browser back to the person's
		/// detail page, otherwise to the Users list.
		/// </summary>
		[HttpPost]
        [ValidateAntiForgeryToken]
		public ActionResult RemoveOrRecover(int userId, bool removeUser, bool isDetail)
        {
            if (PersonRights.IsAdmin(userId) && !PersonPrincipal.CurrentPerson.IsAdmin())
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, Localization.AccessDenied);
            }

            // Runs only after the admin guard above has passed.
            tPerson.RemoveOrRecoverUser(userId, removeUser);

            if (isDetail)
            {
                return RedirectToAction("Index", "User", new { id = userId });
            }
            else
            {
                return RedirectToAction("Index", "Users", null);
            }
        }

        /// <summary>
        /// Hides or shows a person by hideUser; the redirect target follows isDetail exactly as in
        /// RemoveOrRecover.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ShowOrHide(int userId, bool hideUser, bool isDetail)
        {
            if (PersonRights.IsAdmin(userId) && !PersonPrincipal.CurrentPerson.IsAdmin())
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, Localization.AccessDenied);
            }

            tPerson.ShowOrHideUser(userId, hideUser);

            if (isDetail)
            {
                return RedirectToAction("Index", "User", new { id = userId });
            }
            else
            {
                return RedirectToAction("Index", "Users", null);
            }
        }

		/// <summary>
		/// Opens the edit form for a new person from an empty EditUserModel. Submitting it reaches
		/// the Edit POST, where iPersonId 0 marks creation.
		/// </summary>
		[OverrideAuthorization]
		[AccessAuthorize(
			Roles = "Administrator, SettingsManager, ContactManager",
			RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM,
			HideInSaaS = true
		)]
		public ActionResult Create()
        {
            ViewBag.Heading = Localization.NewUser;
			ViewBag.buttonLabel = Localization.Ok;
			ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
			ViewBag.HelpUrl = Help.GetUrl("ui/administration/users/create-user");

			var editUserViewModel = PersonMapper.ToEditUserViewModel(new EditUserModel());
			return View("Edit", editUserViewModel);
        }

		/// <summary>
		/// Same as Create, but the account type is fixed to an application account of type Other,
		/// and the choice is disabled.
		/// </summary>
		[OverrideAuthorization]
        [AccessAuthorize(
            Roles = "Administrator, SettingsManager, ContactManager",
            RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM
        )]
        public ActionResult CreateApplicationAccount()
        {
            ViewBag.Heading = Localization.NewApplicationAccount;
			ViewBag.buttonLabel = Localization.Ok;
			ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
			ViewBag.HelpUrl = Help.GetUrl("ui/administration/users/create-user");

			var editUserViewModel = PersonMapper.ToEditUserViewModel(new EditUserModel());
            editUserViewModel.AppAccountChoiceDisabled = true;
            editUserViewModel.AppAccountTypeField = EditUserViewModel.AppAccountType.Other;

            return View("Edit", editUserViewModel);
        }

        /// <summary>
        /// Returns the profile dialog as a partial view for the given person.
        /// </summary>
        public ActionResult SetProfile(int personId)
        {
			ViewBag.HelpUrl = Help.GetUrl("ui/administration/users/detail/settings-profile");
			SetProfileModel model = new SetProfileModel(personId);

            return PartialView("_SetProfile", model);
        }

		/// <summary>
		/// Success returns Json(1) rather than a view; any failure returns the partial again with
		/// its errors, for the dialog to show.
		/// </summary>
		[HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult SetProfile(SetProfileModel model)
        {
            if (PersonRights.IsAdmin(model.PersonId) && !PersonPrincipal.CurrentPerson.IsAdmin())
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, Localization.AccessDenied);
            }

			ViewBag.HelpUrl = Help.GetUrl("ui/administration/users/detail/settings-profile");

            // ModelPersonId 0 means no profile person was chosen, so the field is flagged before
            // anything is loaded.
            if (model.ModelPersonId == 0)
            {
                ModelState.AddModelError("ModelPersonId", Localization.FillInThisField);
                return PartialView("_SetProfile", model);
            }

            try
            {
                // The person is loaded first and its stored iPersonId, not the posted one, is
                // passed to SetProfile. Any exception here, a failed load included, becomes a
                // model-level error.
                tPerson tp = tPerson.Get(model.PersonId);
                tPerson.SetProfile(tp.iPersonId, model.ModelPersonId);

                return Json(1);
            }
            catch (Exception ex)
            {
                ModelState.AddModelError("", ex.Message);
                return PartialView("_SetProfile", model);
            }
        }

		/// <summary>
		/// Returns the password dialog as a partial view, after the same admin guard.
		/// </summary>
		[OverrideAuthorization]
        [AccessAuthorize(
            Roles = "Administrator, TeamManager, SettingsManager, ContactManager",
            RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM
        )]
        public ActionResult SetPassword(int personId)
        {
            if (PersonRights.IsAdmin(personId) && !PersonPrincipal.CurrentPerson.IsAdmin())
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, Localization.AccessDenied);
            }

			ViewBag.HelpUrl = Help.GetUrl("ui/administration/users/detail/password");

			SetPasswordModel model = new SetPasswordModel(personId);

            return PartialView("_SetPassword", model);
        }

		/// <summary>
		/// Sets a new password. Success returns Json(1); a mismatch or rejected password returns
		/// the partial with errors.
		/// </summary>
		[HttpPost]
        [ValidateAntiForgeryToken]
		[OverrideAuthorization]
		[AccessAuthorize(
			Roles = "Administrator, TeamManager, SettingsManager, ContactManager",
			RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM
		)]
		public ActionResult SetPassword(SetPasswordModel model)
        {
            if (PersonRights.IsAdmin(model.PersonId) && !PersonPrincipal.CurrentPerson.IsAdmin())
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, Localization.AccessDenied);
            }

			ViewBag.HelpUrl = Help.GetUrl("ui/administration/users/detail/password");

			// Compared before nulls are replaced, so two empty (null) fields count as matching and
			// go on as "" to the validator.
			if (model.NewPassword != model.NewPasswordAgain)
            {
                ModelState.AddModelError("NewPasswordAgain", Localization.PasswordMismatch + ".");
                return PartialView("_SetPassword", model);
            }

            model.NewPassword = model.NewPassword ?? "";
            model.NewPasswordAgain = model.NewPasswordAgain ?? "";

            // ModelState is handed to the validator so that its messages appear in the returned
            // partial.
            if (!PersonPrincipal.ValidateNewPassword(ModelState, model.PersonId, model.NewPassword))
            {
                return PartialView("_SetPassword", model);
            }

            PersonPrincipal.ChangePassword(model.PersonId, model.NewPassword);

            return Json(1);
        }

        /// <summary>
        /// Feeds a person picker. "suggestion" searches by the typed query, while "value" resolves
        /// already chosen ids back to display items. Any other Type gives a 400.
        /// </summary>
        public JsonResult SuggestProfile(SuggestQueryModel model)
        {
            if (model.Type == "suggestion")
            {
                IEnumerable<object> items = EditUserModel.GetNewProfileComboBoxItems(model.Query);
                List<SuggestPersonModel> res = new List<SuggestPersonModel>();

                // Items are read dynamically. A missing second display line becomes "", and when
                // PersonEmail is empty, PersonEmail2 is shown instead.
                foreach (dynamic item in items)
                {
                    res.Add(new SuggestPersonModel(
                        item.PersonId,
                        item.DisplayLine1,
                        String.IsNullOrEmpty(item.DisplayLine2) ? "" : item.DisplayLine2,
                        item.PersonPortraitHash,
                        String.IsNullOrEmpty(item.PersonEmail) ? item.PersonEmail2 : item.PersonEmail
                    ));
                }
                return Json(res);
            }
            else if (model.Type == "value")
            {
                List<SuggestPersonModel> res = new List<SuggestPersonModel>();

                if (!String.IsNullOrEmpty(model.Query))
                {
                    // The query is a list of person ids split on the first character of Delimiter.
                    // For "12,40" with Delimiter "," two lookups run. A non-numeric id makes
                    // Int32.Parse throw, and ids with no match are skipped.
                    string[] ids = model.Query.Split(model.Delimiter[0]);
                    foreach (string id in ids)
                    {
                        dynamic item = tPerson.SuggestOne(Int32.Parse(id));
                        if (item != null)
                        {
                            res.Add(new SuggestPersonModel(
                                item.PersonId,
                                item.DisplayLine1,
                                String.IsNullOrEmpty(item.DisplayLine2) ? "" : item.DisplayLine2,
                                item.PersonPortraitHash,
                                String.IsNullOrEmpty(item.PersonEmail) ? item.PersonEmail2 : item.PersonEmail
                            ));
                        }
                    }
                }

                return Json(res);
            }
            else
            {
                throw new CustomHttpException(HttpStatusCode.BadRequest, String.Format("Unrecognized ticket type {0}", model.Type));
            }
        }

        /// <summary>
        /// Same picker protocol as SuggestProfile. The "suggestion" candidates are computed for
        /// person id with the flag false, while "value" resolves ids without using id.
        /// </summary>
        public JsonResult SuggestNewManager(SuggestQueryModel model, int id)
        {
            if (model.Type == "suggestion")
            {
                IEnumerable<object> items = EditUserModel.GetNewManagerComboBoxItems(id, model.Query, false);
                List<SuggestPersonModel> res = new List<SuggestPersonModel>();

                foreach (dynamic item in items)
                {
                    res.Add(new SuggestPersonModel(
                        item.PersonId,
                        item.DisplayLine1,
                        String.IsNullOrEmpty(item.DisplayLine2) ? "" : item.DisplayLine2,
                        item.PersonPortraitHash,
                        String.IsNullOrEmpty(item.PersonEmail) ? item.PersonEmail2 : item.PersonEmail
                    ));
                }
                return Json(res);
            }
            else if (model.Type == "value")
            {
                List<SuggestPersonModel> res = new List<SuggestPersonModel>();

                if (!String.IsNullOrEmpty(model.Query))
                {
                    string[] ids = model.Query.Split(model.Delimiter[0]);
                    foreach (string entityId in ids)
                    {
                        dynamic item = tPerson.SuggestOne(Int32.Parse(entityId));
                        if (item != null)
                        {
                            res.Add(new SuggestPersonModel(
                                item.PersonId,
                                item.DisplayLine1,
                                String.IsNullOrEmpty(item.DisplayLine2) ? "" : item.DisplayLine2,
                                item.PersonPortraitHash,
                                String.IsNullOrEmpty(item.PersonEmail) ? item.PersonEmail2 : item.PersonEmail
                            ));
                        }
                    }
                }

                return Json(res);
            }
            else
            {
                throw new CustomHttpException(HttpStatusCode.BadRequest, String.Format("Unrecognized ticket type {0}", model.Type));
            }
        }
		#endregion
	}
}

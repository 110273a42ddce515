/*
 * Serves a person's create form and settings pages, and supplies delegate candidates for a combo
 * box. Each GET action builds a model and fills ViewBag with the command bar from
 * commandsWrapperService and a help link. Each POST action either runs the model's own Execute or
 * saves through personAbsenceService, then redirects to Settings. The out-of-office post first
 * checks the tenant's Entra auto-reply feature through entraService to decide which absence mode
 * the user may keep. The static delegate query runs on its own through ConnectionScope and does
 * not touch controller state.
 */
using Dapper;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Admin;
using Mimerex.WebApp.Models.Admin.Entra;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Service.Common.Person.Interfaces;
using Microsoft.AspNetCore.Localization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Controllers.Common
{
    public partial class PersonController : Infrastructure.Controller
    {
        [OverrideAuthorization]
        [AccessAuthorize(HideInSaaS = true)]
        public ActionResult Create()
        {
            // Only team managers may open the create form; any other caller gets a 403 through
            // CustomHttpException and sees no view.
            if (PersonPrincipal.Current.IsTeamManager)
            {
                List<EditPersonCheckBoxList> selectedCheckBoxes = new List<EditPersonCheckBoxList>();
                // Each role from this dictionary becomes one checkbox, and every box starts
                // unchecked, so a new user has no roles until the manager ticks some.
                Dictionary<int, string> checkBoxRoles = EditPersonModel.GetCheckBoxRoles(PersonPrincipal.CurrentPersonId);
                foreach (KeyValuePair<int, string> role in checkBoxRoles)
                {
                    EditPersonCheckBoxList checkBoxItem = new EditPersonCheckBoxList(role.Key, role.Value, false);

                    selectedCheckBoxes.Add(checkBoxItem);
                }

                // The model is loaded with person id 0 because the user being created has no id
                // yet; the lines below then fill in the create-only values.
                var model = EditPersonModel.GetPerson(0);
                model.RolesCheckBoxes = selectedCheckBoxes;
                // The form is prefilled with a freshly generated password.
                model.Password = GeneratePassword();
                // The manager who opens the form is set as the new person's manager.
                model.liPersonManagerPersonId = PersonPrincipal.CurrentPersonId;

                ViewBag.Heading = Resources.Localization.NewUser;
                ViewBag.buttonLabel = Resources.Localization.Create;

                // The shared Edit view is reused (see the return below), so this flag, the heading
                // and the button label mark the form as a create form rather than an edit.
                model.CreatingPerson = true;

                ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.PersonCreate, null, null, null);

                ViewBag.HelpUrl = Help.GetUrl("ui/my-team/new-user");

                return View("Edit", model);
            }
            else
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, String.Format(Resources.Localization.AccessDeniedToCreatePerson));
            }
        }

        /// <summary>
        /// Builds a 10-character password where each character is drawn on its own from 36 symbols,
        /// a-z then 0-9. RandomNumberGenerator.GetInt32(36) gives an evenly spread index from 0 to
        /// 35 using the cryptographic generator.
        /// </summary>
        protected string GeneratePassword()
        {
            StringBuilder passwordBuilder = new StringBuilder();

            for (int i = 0; i < 10; i++)
            {
                int randomIndex = RandomNumberGenerator.GetInt32(36);
                char character;

                // Indexes 0-25 map to letters, for example 3 gives 'd'.
                if (randomIndex < 26)
                {
                    character = (char)('a' + randomIndex);
                }
                else
                {
                    // Indexes 26-35 map to digits after subtracting 26, for example 29 gives '3'.
                    character = (char)('0' + (randomIndex - 26));
                }

                passwordBuilder.Append(character);
            }

            return passwordBuilder.ToString();
        }

        /// <summary>
        /// Shows Settings page.
        /// </summary>
        /// <returns>Settings page.</returns>
        public ActionResult Settings()
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/settings");
            // The settings hub page shows no command bar; its subpages set their own Save bar.
            ViewBag.ShowCommandsBar = false;

            PersonSettingsSitesModel model = new PersonSettingsSitesModel();

            return View(model);
        }

        /// <summary>
        /// Shows OutOfOffice page.
        /// </summary>
        /// <returns>OutOfOffice page.</returns>
        public ActionResult OutOfOffice()
        {
            var model = personAbsenceService.GetAbsenceModel();

            model.DelegateGrid = new PersonDelegateGrid();
            // The delegate grid restores its saved state before the view renders.
            model.DelegateGrid.LoadState();

            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave, null, null, null);

            ViewBag.HelpUrl = Help.GetUrl("ui/settings/out-of-office");

            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        /// <summary>
        /// Processes inputs from OutOfOffice page and saves the absence settings.
        /// </summary>
        /// <returns>Redirect.</returns>
        public async Task<ActionResult> OutOfOfficeAsync(AbsenceModel model, CancellationToken cancellationToken)
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/settings/out-of-office");

            // A person with no Entra tenant id looks up settings by tenant id 0.
            var entraModel = entraService.GetSettingsById(currentPersonService.GetCurrentPerson().AzureAdTenantId.GetValueOrDefault());

            var autoRepliesFeatureModel = entraService.CreateFeatureModel<AutoRepliesFeatureModel>(entraModel);

            // Auto-replies are allowed only when the feature model exists, is enabled and has all
            // rights it needs; otherwise the posted choice is cleared, so a form post alone cannot
            // turn it on.
            bool iscorrectRights = autoRepliesFeatureModel != null && autoRepliesFeatureModel.IsEnabled && !entraService.MissingRights(autoRepliesFeatureModel);
            if (!iscorrectRights)
            {
                model.IsOutOfOfficeAutoReplies = false;
            }

            // The two absence modes exclude each other, and auto-replies win when both were
            // posted.
            if(model.IsOutOfOfficeAutoReplies)
            {
                model.IsOutOfOffice = false;
            }
            // Dates are checked only for plain out-of-office; in any other case the model is saved
            // without date checks.
            if (model.IsOutOfOffice == true)
            {
                // The Save bar is set here because the form may be shown again below with errors.
                ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave, null, null, null);

                if (!model.OutOfOfficeSince.HasValue)
                {
                    // An end date without a start date is an error on the start field; leaving
                    // both dates empty is accepted.
                    if (model.OutOfOfficeUntil.HasValue)
                        ModelState.AddModelError(nameof(model.OutOfOfficeSince), Resources.Localization.EnterOutOfOfficeStart);
                }

                if (model.OutOfOfficeSince.HasValue)
                {
                    if (model.OutOfOfficeUntil.HasValue)
                    {
                        // A start after the end fails, for example start 10th and end 5th; equal
                        // dates pass.
                        if (model.OutOfOfficeSince.Value > model.OutOfOfficeUntil.Value)
                            ModelState.AddModelError(nameof(model.OutOfOfficeSince), Resources.Localization.OutOfOfficeIntervalError);
                    }
                }

                // IsValid also reflects model-binding errors, so those send the form back too.
                if (!ModelState.IsValid)
                {
                    return View("OutOfOffice", model);
                }
            }

            // This save is reached when plain out-of-office is off or its dates passed the checks.
            await personAbsenceService.UpdateAbsenceModelAsync(model, cancellationToken);

            return RedirectToAction("Settings", "Person");
        }

        /// <summary>
        /// Returns Language view and special data.
        /// </summary>
        /// <returns>Language view.</returns>
        public ActionResult Localization()
        {
            PersonLocalizationModel model = new PersonLocalizationModel();

            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave, null, null, null);
            ViewBag.HelpUrl = Help.GetUrl("ui/settings/language");

            return View(model);
        }

        /// <summary>
        /// Post localization data.
        /// </summary>
        /// <param name="model">Data from view.</param>
        /// <returns>Redirect.</returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Localization(PersonLocalizationModel model)
        {
            // The current person's cache is cleared so later reads of the person are not served
            // from data cached before this change.
            currentPersonService.ClearCacheForCurrentPerson();

            model.Execute();

            return RedirectToAction("Settings", "Person");
        }

        /// <summary>
        /// Returns Display view and special data.
        /// </summary>
        /// <returns>Display view.</returns>
        public ActionResult Display()
        {
            PersonDisplayModel model = new PersonDisplayModel();

            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave, null, null, null);
            ViewBag.HelpUrl = Help.GetUrl("ui/settings/view");

            return View(model);
        }

        /// <summary>
        /// Post display data.
        /// </summary>
        /// <param name="model">Data from view.</param>
        /// <returns>Redirect.</returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Display(PersonDisplayModel model)
        {
            // Unlike the localization post, this one runs the model without clearing the person
            // cache.
            model.Execute();

            return RedirectToAction("Settings", "Person");
        }

        #region GetComboBoxItems

        /// <summary>
        /// Delegate combo box items
        /// </summary>
        /// <returns>Query</returns>
        public async static Task<IEnumerable<object>> GetDelegateComboBoxItemsAsync(string query, int personId, int accountId, CancellationToken cancellationToken)
        {
            // The scope provides the connection and transaction, and the using block disposes the
            // scope when the query finishes.
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // Combines two result sets. The first holds active, visible, non-disabled persons
                // who have a login or SAM account name, belong to the given account (a null
                // account counts as 0), are not the caller and match the name filter. The second
                // holds the caller's currently set delegate. UNION drops rows that appear in both,
                // and TOP 50 keeps the first 50 by name. A null query skips the name filter. The
                // collation makes matching case- and accent-insensitive, so "rene" matches "René".
                return await scope.Connection.QueryAsync(new CommandDefinition(
                    @"SELECT TOP 50 * FROM
                    (
                        SELECT tPerson.iPersonId, tPerson.sPerson, tPerson.sPersonEmail, a.sAccount, tPerson.PersonPortraitHash
                        FROM tPerson 
                            LEFT JOIN tAccount a on tPerson.liAccountId = a.iAccountId
                        WHERE
                            dPersonRemoved IS NULL
                            AND bHidden = 0 AND bPersonAccountDisabled = 0
                            AND (sPersonLogin IS NOT NULL OR SamAccountName IS NOT NULL)
                            AND iPersonId != @iLoginPersonId
                            AND ISNULL(liAccountId, 0) = @iAccountId
                            AND (@query is null OR sPerson LIKE '%'+@query+'%' COLLATE Latin1_General_CI_AI)
                        UNION
                        SELECT Delegate.iPersonId, Delegate.sPerson, Delegate.sPersonEmail, a.sAccount, Delegate.PersonPortraitHash
                        FROM tPerson Delegate
                            INNER JOIN tPerson This ON This.liPersonDelegatePersonId = Delegate.iPersonId
                            LEFT JOIN tAccount a on Delegate.liAccountId = a.iAccountId
                        WHERE This.iPersonId = @iLoginPersonId AND (@query is null OR This.sPerson LIKE '%'+@query+'%' COLLATE Latin1_General_CI_AI)
                    ) delegates
                    ORDER BY sPerson",
                    new { query, iLoginPersonId = personId, iAccountId = accountId },
                    scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
            }
        }


        #endregion
    }
}

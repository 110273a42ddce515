/*
 * Serves the screens that edit and delete a person. The GET Edit action rejects the request with
 * 403 if the target is an admin and the caller is not, or if the caller is not a team manager or
 * may not edit that person; it then builds role checkboxes and renders the form. The POST Edit
 * action checks field lengths, re-renders on errors (create or edit wording from CreatingPerson),
 * and otherwise calls model.Execute and redirects. Delete applies the same admin guard before
 * removing the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;

namespace Mimerex.WebApp.Controllers.Common;

public partial class PersonController : Infrastructure.Controller
{
    #region Edit

    // GET: /Person/Edit/5  
    public ActionResult Edit(int id)
    {
        //testování existence oprávnění ADMIN
        if (PersonRights.IsAdmin(id) && !PersonPrincipal.CurrentPerson.IsAdmin())
            throw new CustomHttpException(System.Net.HttpStatusCode.Forbidden, Resources.Localization.AccessDenied);

        // Both permission checks run before the zero-id redirect, so even a request for id 0 needs
        // team-manager rights.
        if (PersonPrincipal.Current.IsTeamManager == false ||
            EditPersonModel.CanEditPerson(id) == false)
            throw new CustomHttpException(System.Net.HttpStatusCode.Forbidden, Resources.Localization.AccessDeniedToEditPerson);

        if (id == 0)
            return RedirectToAction("Index", "TeamManagement");

        // Roles the edited person currently holds, used below only to decide which checkboxes
        // start ticked.
        List<int> roles = EditPersonModel.GetEditedPersonRoles(id);
        List<EditPersonCheckBoxList> checkBoxRolesList = new List<EditPersonCheckBoxList>();
        // The choices are keyed by role id and come from the current user's id, not the edited
        // person's. A held role missing from this dictionary gets no checkbox.
        Dictionary<int, string> CheckBoxRoles = EditPersonModel.GetCheckBoxRoles(PersonPrincipal.CurrentPersonId);

        foreach (var item in CheckBoxRoles)
        {
            bool isChecked = false;
            // For example, held roles [3, 5] against choices {3, 4} give 3 ticked and 4 unticked,
            // and 5 is not shown.
            if (roles.Contains(item.Key))
                isChecked = true;

            EditPersonCheckBoxList obj = new EditPersonCheckBoxList(item.Key, item.Value, isChecked);
            checkBoxRolesList.Add(obj);
        }
        EditPersonModel model = EditPersonModel.GetPerson(id);
        model.RolesCheckBoxes = checkBoxRolesList;

        ViewBag.Heading = Resources.Localization.UserSettings;
        ViewBag.buttonLabel = Resources.Localization.Edit;
        ViewBag.Navigation = commandsWrapperService.SetCommands(Models.Commands.CommandsForPage.PersonEdit);

        ViewBag.HelpUrl = Help.GetUrl("ui/my-team/new-user-edit");

        return View(model);
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public ActionResult Edit(EditPersonModel model)
    {
        // The ?. makes a null field skip the check. Only lengths above 255 fail, so 255 characters
        // pass and 256 add an error under that field's key.
        if (model.sPersonLogin?.Length > 255)
            ModelState.AddModelError("sPersonLogin", string.Format(Resources.Localization.StringMaxLength, string.Empty, 255));
        if (model.sPerson?.Length > 255)
            ModelState.AddModelError("sPerson", string.Format(Resources.Localization.StringMaxLength, string.Empty, 255));
        if (model.sPersonDepartment?.Length > 255)
            ModelState.AddModelError("sPersonDepartment", string.Format(Resources.Localization.StringMaxLength, string.Empty, 255));
        if (model.sPersonWorkPosition?.Length > 255)
            ModelState.AddModelError("sPersonWorkPosition", string.Format(Resources.Localization.StringMaxLength, string.Empty, 255));
        if (model.sPersonEmail?.Length > 255)
            ModelState.AddModelError("sPersonEmail", string.Format(Resources.Localization.StringMaxLength, string.Empty, 255));
        if (model.sPersonPhone?.Length > 255)
            ModelState.AddModelError("sPersonPhone", string.Format(Resources.Localization.StringMaxLength, string.Empty, 255));
        if (model.sPersonMobile?.Length > 255)
            ModelState.AddModelError("sPersonMobile", string.Format(Resources.Localization.StringMaxLength, string.Empty, 255));

        if (ModelState.IsValid == false)
        {
            // CreatingPerson lets this one action serve both forms, so the headings, button label
            // and help page must match the form being redisplayed.
            if (model.CreatingPerson)
            {
                ViewBag.Heading = Resources.Localization.NewUser;
                ViewBag.buttonLabel = Resources.Localization.Create;
                ViewBag.Navigation = commandsWrapperService.SetCommands(Models.Commands.CommandsForPage.PersonCreate);

                ViewBag.HelpUrl = Help.GetUrl("ui/my-team/new-user");
            }
            else
            {
                // On an invalid edit post, the admin guard from the GET action is applied again
                // before the form is re-rendered.
                if (PersonRights.IsAdmin(model.iPersonId) && !PersonPrincipal.CurrentPerson.IsAdmin())
                    throw new CustomHttpException(System.Net.HttpStatusCode.Forbidden, Resources.Localization.AccessDenied);

                ViewBag.Heading = Resources.Localization.UserSettings;
                ViewBag.buttonLabel = Resources.Localization.Edit;
                ViewBag.Navigation = commandsWrapperService.SetCommands(Models.Commands.CommandsForPage.PersonEdit);

                ViewBag.HelpUrl = Help.GetUrl("ui/my-team/new-user-edit");
            }

            return View(model);
        }

        try
        {
            // Execute performs the save; its validation failures come back as the
            // ValidationException caught below.
            model.Execute();

            // A form opened in a popup gets an empty view instead of a redirect to the detail
            // page.
            if (model.Popup == true)
                return View("PopupEmpty");

            return RedirectToAction("Detail", "Person", new { @id = model.iPersonId, tab = "general" });
        }
        catch (Mimerex.API.SD.Exceptions.ValidationException exc)
        {
            // An empty key makes this a model-level error rather than one tied to a single field.
            ModelState.AddModelError(string.Empty, exc.Message);
            if (model.CreatingPerson)
            {
                ViewBag.Heading = Resources.Localization.NewUser;
                ViewBag.buttonLabel = Resources.Localization.Create;

                ViewBag.HelpUrl = Help.GetUrl("ui/my-team/new-user");
            }
            else
            {
                ViewBag.Heading = Resources.Localization.UserSettings;
                ViewBag.buttonLabel = Resources.Localization.Edit;

                ViewBag.HelpUrl = Help.GetUrl("ui/my-team/new-user-edit");
            }

            return View(model);
        }
    }

    #endregion

    #region Delete

    // GET: /Person/Delete/5  
    public ActionResult Delete(int id)
    {
        //testování existence oprávnění ADMIN
        if (PersonRights.IsAdmin(id) && !PersonPrincipal.CurrentPerson.IsAdmin())
            throw new CustomHttpException(System.Net.HttpStatusCode.Forbidden, Resources.Localization.AccessDenied);

        // Only the admin guard above is checked before this call, and the true flag is passed on
        // unchanged.
        tPerson.RemoveOrRecoverUser(id, true);

        return RedirectToAction("Index", "TeamManagement");
    }

    #endregion
}

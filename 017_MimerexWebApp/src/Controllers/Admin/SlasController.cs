/*
 * Serves the admin pages, dialogs and POST handlers that manage which SLAs are assigned to service
 * desk sections, users and roles. Full-page actions fill ViewBag with navigation commands from the
 * injected commands wrapper service and a help URL, then render a view over a model built from the
 * route id. Dialog actions build edit or replace models and return partial views. POST actions
 * validate the model, persist it through SectionRight's static methods, and return JSON on
 * success. On failure they re-render the partial with model-state errors.
 */
using System;
using Mimerex.API.SD.Exceptions;
using Mimerex.WebApp.Mappers.SD;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Admin.Rights;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Rights;
using Mimerex.WebApp.Models.Sections;
using Mimerex.WebApp.Models.Slas;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Microsoft.AspNetCore.Mvc;

using static Mimerex.WebApp.Models.Rights.ReplaceAllRightsModel;

using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;

namespace Mimerex.WebApp.Controllers.Admin;

/// <summary>
/// Class-level access rule; actions marked OverrideAuthorization swap it for their own role list,
/// so UserSlas admits ContactManager but not SectionAdmin, while the rights-editing actions admit
/// all four roles.
/// </summary>
[AccessAuthorize(Roles = "Administrator, SectionAdmin, SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
public class SlasController : Infrastructure.Controller
{
    private readonly ICommandsWrapperService commandsWrapperService;

    public SlasController(ICommandsWrapperService commandsWrapperService) : base("slas", AppIds.Admin)
    {
        this.commandsWrapperService = commandsWrapperService;
    }

    public ActionResult Index()
    {
        ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.SlasIndex);
        ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/sla");
        return View(new SlasModel());
    }

    public ActionResult GetDetail(int SlaId)
    {
        // Loads the SLA by the id bound from the request and returns only the detail fragment,
        // without navigation or help URL.
        var model = SlaDetailsModel.Get(SlaId);

        return PartialView("~/Views/Sla/_Detail.cshtml", model);
    }

    public ActionResult SectionSlas(int sectionId)
    {
        ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.SectionSlasRightsIndex, sectionId);
        ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/service/detail/sla");
        return View("~/Views/Slas/SectionSlasRights.cshtml", new SectionSlasRightsModel(sectionId));
    }

    [OverrideAuthorization]
    [AccessAuthorize(Roles = "Administrator, SettingsManager, ContactManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
    public ActionResult UserSlas(int userId)
    {
        ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.SlasRightsIndex);
        ViewBag.HelpUrl = Help.GetUrl("ui/administration/users/detail/sla");
        // User and role pages share one view and model type; the boolean is true here and false in
        // RoleSlas, which tells the model whether the id is a user id or a role id.
        return View("~/Views/Slas/SlasRights.cshtml", new SlasRightsModel(userId, true));
    }

    [OverrideAuthorization]
    [AccessAuthorize(Roles = "Administrator, SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
    public ActionResult RoleSlas(int roleId)
    {
        ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.SlasRightsIndex);
        ViewBag.HelpUrl = Help.GetUrl("ui/administration/groups/detail/sla");
        return View("~/Views/Slas/SlasRights.cshtml", new SlasRightsModel(roleId, false));
    }

    [OverrideAuthorization]
    [AccessAuthorize(Roles = "Administrator, SettingsManager, ContactManager, SectionAdmin", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public ActionResult RemoveSlasRights(string rulesIds)
    {
        // A null or empty id list skips deletion, but the action still returns 1, so the client
        // sees the same reply whether or not anything was removed.
        if (!String.IsNullOrEmpty(rulesIds))
        {
            SectionRight.DeleteSlaRights(rulesIds);
        }
        return Json(1);
    }

    [OverrideAuthorization]
    [AccessAuthorize(Roles = "Administrator, SettingsManager, ContactManager, SectionAdmin", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
    public ActionResult CreateSlasRight(int Id, int type)
    {
        EditSlaRightsModel model;
        // The meaning of Id depends on type: 1 treats it as a section id, 2 as a person id, and
        // any other value falls to the role branch and treats it as a role id.
        if (type == 1)
        {
            // GetRight(0) supplies a blank section-based model, whereas users and roles get the
            // EditSlaRightsUserOrRoleModel subtype.
            model = EditSlaRightsModel.GetRight(0);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/service/detail/sla/sla-assignment");
            model.liHdSectionId = Id;
        }
        else if (type == 2)
        {
            model = new EditSlaRightsUserOrRoleModel();
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/users/detail/sla/sla-sla");
            model.liSlaRightsPersonId = Id;
        }
        else
        {
            model = new EditSlaRightsUserOrRoleModel();
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/groups/detail/sla/sla-sla");
            model.liSlaRightsRoleId = Id;
        }

        // Every newly created assignment starts with the default flag set; the same partial then
        // serves both create and edit.
        model.bSlaRightsDefault = true;
        // Type is copied from the raw integer so the POST handler can later pick the help URL and
        // validation rules by it.
        model.Type = (TypeEnum)type;

        return PartialView("~/Views/Slas/_EditSlaRights.cshtml", model);
    }

    public ActionResult EditSlaRight(int Id)
    {
        var model = EditSlaRightsModel.GetRight(Id);
        // Editing an existing assignment through this GET action is always treated as a
        // section-based right.
        model.Type = TypeEnum.Section;
        ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/service/detail/sla/sla-assignment");
        return PartialView("~/Views/Slas/_EditSlaRights.cshtml", model);
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public ActionResult EditSlaRight(EditSlaRightsModel model)
    {
        switch (model.Type)
        {
            case TypeEnum.Section:
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/service/detail/sla/sla-assignment");
                break;
            case TypeEnum.User:
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/users/detail/sla/sla-sla");
                break;
            case TypeEnum.Role:
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/groups/detail/sla/sla-sla");
                break;
        }

        // A section-based right needs at least one target: a person id list, a role id list, or a
        // single member id other than zero.
        if ((model.Type == TypeEnum.Section) && String.IsNullOrEmpty(model.PersonsIds) && String.IsNullOrEmpty(model.RolesIds) && (model.SectionRightsMemberId == 0))
        {
            ModelState.AddModelError("SectionRightsMemberId", Resources.Localization.ChooseUserOrRole);
        }

        // User- or role-based rights instead need at least one section selected; both checks add
        // errors rather than returning early, so all messages show together.
        if ((model.Type != TypeEnum.Section) && String.IsNullOrEmpty(model.SectionIds))
        {
            ModelState.AddModelError("sectionsGrid", Resources.Localization.ChooseHdSection);
        }

        if (!ModelState.IsValid)
        {
            if (model.Type == TypeEnum.Section)
            {
                return PartialView("~/Views/Slas/_EditSlaRights.cshtml", model);
            }
            else
            {
                // The posted model binds as the base type, so for users and roles it is mapped
                // back to the user-or-role model before re-rendering the dialog.
                model = SlaMapper.ToEditSlaRightsUserOrRoleModel(model);

                return PartialView("~/Views/Slas/_EditSlaRights.cshtml", model);
            }
        }

        // Runs only after both checks pass; returning 1 signals the client that the dialog can
        // close.
        SectionRight.AddOUpdateSlaRight(model, 0);

        return Json(1);
    }


    [Require("Id")]
    public ActionResult ReplaceSlasRights(int Id, String multiSelectedSectionsIds = "")
    {
        var model = new ReplaceAllRightsModel(Id);
        model.SectionsIds = multiSelectedSectionsIds;
        // An empty multi-select list means the dialog was opened for one section, so the
        // single-section help page is used; any ids switch it to the multi-edit help page.
        ViewBag.HelpUrl = String.IsNullOrEmpty(model.SectionsIds) ? Help.GetUrl("ui/administration/service-desk/service/detail/sla/rewrite-sla-authorization") : Help.GetUrl("ui/administration/service-desk/service/multi-edit/sla");
        return PartialView("~/Views/Slas/_ReplaceSlaRights.cshtml", model);
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    [Require("SectionId")]
    public ActionResult ReplaceSlasRights(ReplaceAllRightsModel model)
    {
        ViewBag.HelpUrl = String.IsNullOrEmpty(model.SectionsIds) ? Help.GetUrl("ui/administration/service-desk/service/detail/sla/rewrite-sla-authorization") : Help.GetUrl("ui/administration/service-desk/service/multi-edit/sla");
        // Overwriting from the requesters of another service needs that source section, so a
        // ModelSectionId of 0 stops here with a field error.
        if ((model.ReplaceRights == ReplaceMethod.OverwriteByRequestersOfService) && (model.ModelSectionId == 0))
        {
            ModelState.AddModelError("ModelSectionId", Resources.Localization.ChooseSection);
            return PartialView("~/Views/Slas/_ReplaceSlaRights.cshtml", model);
        }

        try
        {
            SectionRight.ReplaceSlaRights(model);

            return Json(new { isSuccess = true });
        }
        catch (InheritanceException ex)
        {
            return Json(new { isSuccess = false, message = ex.Message });
        }
        catch (Exception ex)
        {
            ModelState.AddModelError("", ex.Message);
            return PartialView("~/Views/Slas/ReplaceSlaRights.cshtml", model);
        }
    }
}

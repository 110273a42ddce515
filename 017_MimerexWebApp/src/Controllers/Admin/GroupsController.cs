/*
 * Serves the group administration page and the partial views used to pick groups, users or
 * approvers. Index builds the page navigation from the injected commands service, adds a help link
 * and renders an empty groups model. Both selector actions render the same shared partial view,
 * each with a model built for its selection type.
 */
using Mimerex.API;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Microsoft.AspNetCore.Mvc;

namespace Mimerex.WebApp.Controllers.Admin;

[Infrastructure.Attributes.AccessAuthorize(Roles = "Administrator, SettingsManager, SectionAdmin", RequiredModules = Infrastructure.Attributes.AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
public class GroupsController : Infrastructure.Controller
{
    private readonly ICommandsWrapperService commandsWrapperService;

    public GroupsController(ICommandsWrapperService commandsWrapperService)
        : base("groups", AppIds.Admin)
    {
        this.commandsWrapperService = commandsWrapperService;
    }

    public ActionResult Index(int id = 0)
    {
        // The route id goes straight to SetCommands; it falls back to 0 when the request omits it.
        ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.GroupsIndex, id);

        ViewBag.HelpUrl = Help.GetUrl("ui/administration/groups");

        return View(new GroupsModel());
    }

    public ActionResult GroupsUsersSelector(GroupUserSelectorModel.SelectionType selection, bool checkRightsForGroups = false)
    {
        var model = new GroupUserSelectorModel(selection, checkRightsForGroups);

        return PartialView("~/Views/Groups/_GroupsUsersSelector.cshtml", model);
    }

    /// <summary>
    /// OverrideAuthorization drops the class-level role and module requirement, so only the SD
    /// module combination below applies to this action.
    /// </summary>
    [OverrideAuthorization]
    [Infrastructure.Attributes.AccessAuthorize(RequiredModules = Infrastructure.Attributes.AccessAuthorizeAttribute.ModulesCombination.SD)]
    public ActionResult ApproversSelector()
    {
        // Rights checking is off here, which matches the default that GroupsUsersSelector uses
        // when checkRightsForGroups is not given.
        var model = new GroupUserSelectorModel(GroupUserSelectorModel.SelectionType.Approvers, false);

        return PartialView("~/Views/Groups/_GroupsUsersSelector.cshtml", model);
    }
}

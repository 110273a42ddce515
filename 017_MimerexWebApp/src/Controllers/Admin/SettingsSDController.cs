/*
 * Serves the administration pages for service-desk settings: an index page plus paired GET and
 * POST actions for general, notification and attendance settings. Each GET loads current settings
 * through the model's static Get, puts a help link and a command bar into ViewBag, and renders the
 * view. Each POST saves through the model's static Save and redirects to Index, or re-renders the
 * form when validation fails. The class attribute limits access to the Administrator or
 * SettingsManager roles with the SD module; the GET Attendance action carries its own module
 * requirement as well.
 */
using System;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Infrastructure;
using Newtonsoft.Json;
using Mimerex.WebApp.Models.SettingsSD;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Models.Commands;

namespace Mimerex.WebApp.Controllers.Admin;

[AccessAuthorize(Roles = "Administrator,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
public class SettingsSDController : Infrastructure.Controller
{
    /// <summary>
    /// Builds the command bar placed in ViewBag.Navigation by every settings form action.
    /// </summary>
    private readonly ICommandsWrapperService commandsWrapperService;

    /// <summary>
    /// The base constructor receives the "settingsSD" key and the Admin application id.
    /// </summary>
    public SettingsSDController(ICommandsWrapperService commandsWrapperService) : base("settingsSD", AppIds.Admin)
    {
        this.commandsWrapperService = commandsWrapperService;
    }

    public IActionResult Index()
    {
        ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/settings");
		// The index page has no command bar, unlike the form pages.
		ViewBag.ShowCommandsBar = false;

        return View(new AdminSdSettingsSitesModel());
    }

    #region General

    public ActionResult General()
    {
        var model = SettingsSDGeneralModel.Get();

        ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/settings/general");

        // A font style equal to the localized default gets only the submit/save commands; any
        // other value gets the SettingsSDGeneral command set.
        if (model.DefaultHtmlFontStyle == Localization.DefaultHtmlTextFont)
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave);
        }
        else
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.SettingsSDGeneral);
        }

        return View(model);
    }

    [HttpPost]
    public ActionResult General(SettingsSDGeneralModel model)
    {
        // Navigation is set before validation so that a re-rendered invalid form still shows its
        // command bar.
        ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave);

        if (this.ModelState.IsValid)
        {
            SettingsSDGeneralModel.Save(model);

            return RedirectToAction("Index", "SettingsSD");
        }

        return View(model);
    }

    #endregion

    #region Notifications

    public ActionResult Notifications()
    {
        ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave);
        ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/settings/notification");

        var model = SettingsSDNotificationsModel.Get();

        return View(model);
    }

    [HttpPost]
    public ActionResult Notifications(SettingsSDNotificationsModel model)
    {
        ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave);

        if (this.ModelState.IsValid)
        { 
            SettingsSDNotificationsModel.Save(model);

            return RedirectToAction("Index", "SettingsSD");
        }

        // The help link is needed only when the form is re-rendered, because a successful save
        // redirects.
        ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/settings/notification");

        return View(model);
    }

    public ActionResult EditNotification(string notification)
    {
        // The notification argument is a JSON string that Newtonsoft turns into a
        // NotificationStyle, which the partial view then renders for editing.
        var obj = JsonConvert.DeserializeObject<SettingsSDNotificationsModel.NotificationStyle>(notification);

        ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/settings/notification/notification-style");

        return PartialView("~/Views/SettingsSD/_EditNotification.cshtml", obj);
    }

    #endregion

    #region Attendance

    [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDandAttendance)]
    public ActionResult Attendance()
    {
        ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave);
        ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/settings/attendance");

        var model = SettingsSDAttendanceModel.Get();

        return View(model);
    }

    [HttpPost]
    public ActionResult Attendance(SettingsSDAttendanceModel model)
    {
        // Only the minutes check gates the save, since ModelState.IsValid is not consulted here.
        // For example, "abc" gets EnterNumber, "-3" gets EnterPositiveNumber, and "0" or "15" are
        // saved.
        bool isNumerical = int.TryParse(model.minutes, out int n);
        if (!isNumerical || n < 0)
		{
            if (!isNumerical)
            {
                ModelState.AddModelError("minutes", Localization.EnterNumber);
            }
			else
			{
				ModelState.AddModelError("minutes", Localization.EnterPositiveNumber);
			}            
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/settings/attendance");
            return View("Attendance", model);
        }
		
        SettingsSDAttendanceModel.Save(model);

		return RedirectToAction("Index", "SettingsSD");
    }

    #endregion
}

/*
 * Handles a single detect profile: its detail page and partial, the create and edit form, deleting
 * it, and checking whether it is in use. Create and the edit GET both render the Edit view. The
 * edit POST validates the input, shows the form again if validation fails, and otherwise saves the
 * profile and redirects. After saving, it goes either to a popup page or to the profile's detail
 * page.
 */
namespace Mimerex.WebApp.Controllers.Admin;

using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.DetectProfiles;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Models.Database;


[AccessAuthorize(Roles = "Administrator,AssetAdministrator,SettingsManager",
	RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandDiscoveryAgent)]
public class DetectProfileController : Infrastructure.Controller
{
	private readonly ICommandsWrapperService commandsWrapperService;
	
	public DetectProfileController(ICommandsWrapperService commandsWrapperService) : base("detectProfiles", AppIds.Admin)
	{
		this.commandsWrapperService = commandsWrapperService;
	}


	public ActionResult Index(int id)
	{
		DetectProfileDetailModel model = DetectProfileDetailModel.Get(id);
		// Page commands are added only when the loaded model has a positive id, so a page whose
		// model id is zero or less has no navigation.
		if (model.id > 0)
			ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.DetectProfileIndex, id);

		ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/detect-profiles/detail");
		return View(model);
	}


	public ActionResult Detail(int id)
	{
		// An id of zero or less returns an empty response instead of rendering the partial.
		if (id > 0)
			return PartialView("~/Views/DetectProfile/_Detail.cshtml", DetectProfileDetailModel.Get(id));
		return new EmptyResult();
	}


	public ActionResult Edit(int id)
	{
		ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
		ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/detect-profiles/detail/edit");
		return View(DetectProfileEditModel.Get(id));
	}


	[HttpPost]
	[ValidateAntiForgeryToken]
	public ActionResult Edit(DetectProfileEditModel model, bool isPopup)
	{
		#region Validation

		// Because of the null-conditional, a null field skips the check; a 256-character name
		// fails it. The error is keyed by property name, with an empty first format argument and
		// 255 as the limit.
		if (model.ProfileName?.Length > 255)
			ModelState.AddModelError("ProfileName", string.Format(Resources.Localization.StringMaxLength, string.Empty, 255));

		if (model.SwIncludeFiles?.Length > 255)
			ModelState.AddModelError("SwIncludeFiles", string.Format(Resources.Localization.StringMaxLength, string.Empty, 255));

		if (model.SwExcludeFiles?.Length > 255)
			ModelState.AddModelError("SwExcludeFiles", string.Format(Resources.Localization.StringMaxLength, string.Empty, 255));

		#endregion

		// A failed check renders the form again by explicit path. An id of 0 selects the
		// create-profile help page, and any other id selects the edit help page.
		if (!ModelState.IsValid)
		{
			ViewBag.isPopup = isPopup;
			ViewBag.NoNav = true;
			ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
			ViewBag.HelpUrl = model.id == 0
				? Help.GetUrl("ui/administration/asset-management/detect-profiles/create-profile")
				: Help.GetUrl("ui/administration/asset-management/detect-profiles/detail/edit");
			return View("~/Views/DetectProfile/Edit.cshtml", model);
		}

		model.Save();

		// When isPopup is true, the redirect goes to PopupEmpty with the profile id and fixed type
		// and source values instead of the detail page.
		if (isPopup)
			return RedirectToAction("Index", "PopupEmpty",
				new { model.id, type = "detectProfile", source = "scanprofilesuggest" });
		
		return RedirectToAction("Index", "DetectProfile", new { model.id });
	}


	/// <summary>
	/// The form starts from the default profile settings with only the name replaced, which is
	/// empty unless a name is given, and it reuses the Edit view.
	/// </summary>
	public ActionResult Create(string name = "")
	{
		ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
		ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/detect-profiles/create-profile");
		DetectProfileEditModel model = DetectProfileEditModel.GetDefaultProfileSettings();
		model.ProfileName = name;
		return View("Edit", model);
	}


	[HttpPost]
	public ActionResult Delete(int id)
	{
		DetectProfile.Delete(id);
		// After deletion, the user is sent to the profile list handled by
		// DetectProfilesController.
		return RedirectToAction("Index", "DetectProfiles");
	}


	public ActionResult IsProfileUsed(int id)
	{
		return Json(DetectProfile.IsProfileUsed(id));
	}
}

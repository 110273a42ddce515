/*
 * Serves the administration pages for numeric sequences: a list page, a popup editor, and bulk
 * enable, disable and delete actions that take comma-separated id lists. Each page action fills
 * ViewBag with navigation commands and a help link before rendering its view. Saving first
 * validates the posted model and, for object-type usage, checks for a class collision. It then
 * writes the sequence, and only after that its class relations, because the relations need the id
 * the save returns.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.ViewModels.Admin;
using Mimerex.WebApp.ViewModels.Shared;

namespace Mimerex.WebApp.Controllers.Admin;

/// <summary>
/// Access requires one of the listed roles together with the AM module combination.
/// </summary>
[AccessAuthorize(Roles = "Administrator,AssetAdministrator,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
public class NumericSequencesController : Infrastructure.Controller
{
	private readonly INumericSequenceService numericSequenceService;
	private readonly ICommandsWrapperService commandsWrapperService;
	public NumericSequencesController(INumericSequenceService numericSequenceService, ICommandsWrapperService commandsWrapperService)
		: base("NumericSequences", AppIds.AM)
	{
		this.commandsWrapperService = commandsWrapperService;
		this.numericSequenceService = numericSequenceService;
	}

	public ActionResult Index()
	{
		ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.NumericSequences);
		ViewBag.HelpUrl = Infrastructure.Help.GetUrl(@"ui/administration/asset-management/numeric-sequences");

		return PartialView("~/Views/Admin/NumericSequences/Index.cshtml", new NumericSequencesViewModel());
	}

	public ActionResult Edit(int? id)
	{
		// A missing id is passed to GetModel as 0, the same value the help-link choice below
		// treats as a new sequence.
		var numericSequenceViewModel = NumericSequenceEditViewModel.GetModel(id ?? 0);

		ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
		ViewBag.IsPopup = true;

		if (id == 0)
			ViewBag.HelpUrl = Infrastructure.Help.GetUrl(@"ui/administration/asset-management/numeric-sequences/new-sequence");
		else
			ViewBag.HelpUrl = Infrastructure.Help.GetUrl(@"ui/administration/asset-management/numeric-sequences/edit");

		return View("~/Views/Admin/NumericSequence/_Edit.cshtml", numericSequenceViewModel);
	}

	[HttpPost]
	public ActionResult Edit(NumericSequenceEditViewModel model)
	{
		// Only usage 2 counts as object type; for any other usage the class list stays empty.
		var isObjectType = model.UsageId == 2;
		var classes = isObjectType ? model.AssignedClasses.ToIntList() : [];
		string collisionClassName = string.Empty;

		// The collision check runs only for object-type sequences that have a property; a
		// non-empty returned name blocks the save just like a model-state error.
		if (model.PropertyId != null && isObjectType)
			collisionClassName = numericSequenceService.GetCollisionSequence(classes, model.PropertyId.GetValueOrDefault(), model.Id);

		model.ValidateValues(ModelState);

		if (!ModelState.IsValid || !string.IsNullOrEmpty(collisionClassName))
		{
			// The collision is added as a model-level error so the redisplayed popup shows it with
			// the class name.
			if (!string.IsNullOrWhiteSpace(collisionClassName))
				ModelState.AddModelError(string.Empty, string.Format(Resources.Localization.NSClassCollisionError, collisionClassName));

			if (model.Id == 0)
				ViewBag.HelpUrl = Infrastructure.Help.GetUrl(@"ui/administration/asset-management/numeric-sequences/new-sequence");
			else
				ViewBag.HelpUrl = Infrastructure.Help.GetUrl(@"ui/administration/asset-management/numeric-sequences/edit");

			ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
			ViewBag.IsPopup = true;

			return View("~/Views/Admin/NumericSequence/_Edit.cshtml", model);
		}

		// For non-object usage, existing class relations are removed and the property is cleared
		// before saving, so the stored record keeps no object binding.
		if(!isObjectType)
		{
			numericSequenceService.DeleteObjectRelations(model.Id);
			model.PropertyId = null;
		}

		long returnedId = numericSequenceService.CreateOrUpdate(model.ToDatabaseObject());

		// Relations are written after CreateOrUpdate because a new sequence only gets its id from
		// that call.
		if(isObjectType)
			numericSequenceService.UpdateObjectRelations(classes, (int)returnedId);

		return RedirectToAction("Index", "PopupEmpty", new SelectedIdViewModel(model.Id));
	}

	[HttpPost]
	public ActionResult Enable(string ids)
	{
		// For example, "3,7" enables 3 and then 7; an entry int.Parse cannot read throws, and ids
		// handled before it stay enabled.
		foreach (string id in ids.Split(','))
		{
			int sequenceId = int.Parse(id.ToString());
			numericSequenceService.EnableSequence(sequenceId);
		}

		return Json(0);
	}

	[HttpPost]
	public ActionResult Disable(string ids)
	{
		foreach (string id in ids.Split(','))
		{
			// Same parsing as Enable; each id is disabled in turn.
			int sequenceId = int.Parse(id.ToString());
			numericSequenceService.DisableSequence(sequenceId);
		}

		return Json(0);
	}

	[HttpPost]
	public ActionResult Delete(string ids)
	{
		foreach (string id in ids.Split(','))
		{
			int numericSequeceId = int.Parse(id.ToString());
			// Each sequence is reloaded to read IsSystem; system sequences are skipped without any
			// error while the rest are deleted.
			var numericSequece = NumericSequenceEditViewModel.GetModel(numericSequeceId);

			if (!numericSequece.IsSystem)
				numericSequenceService.Delete(numericSequece.ToDatabaseObject());
		}

		return Json(0);
	}
}

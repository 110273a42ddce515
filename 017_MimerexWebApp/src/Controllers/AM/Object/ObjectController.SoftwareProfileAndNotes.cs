/*
 * Part of the object controller that serves popup dialogs for an object's software profile and
 * diary notes, plus a JSON preview of object properties. The software profile dialog is loaded for
 * a comma-separated set of object ids and posted back with its exceptions as a JSON string, which
 * are converted into API exception records before the profile is written. Note actions create or
 * edit a single diary entry with server-side length checks, or delete several kinds of log records
 * at once. GET and failed POST paths fill the same ViewBag values (OK-only commands, help link,
 * popup flags) so the shared views render alike.
 */
using Mimerex.API;
using Mimerex.API.AM;
using Mimerex.API.AM.Model;
using Mimerex.API.Utils;
using Mimerex.WebApp.Common;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Mappers.AM;
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Models.AM.Property;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.ObjHistories;
using Mimerex.WebApp.Models.SWProfiles;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.ViewModels;
using Mimerex.WebApp.ViewModels.AM;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Controllers.AM.Object
{
	public partial class ObjectController : Infrastructure.Controller
	{
		[HttpPost]
		public async Task<ActionResult> SoftwareProfileAsync(string objectIds, CancellationToken cancellationToken)
		{
			ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
			ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/software-profile");
			ViewBag.isPopup = true;
			ViewBag.NoNav = true;
			// The view model loads current profile data itself through the objects service, using
			// the raw id string.
			var viewModel = await ObjectSoftwareProfileViewModel.CreateAsync(objectsService, objectIds, cancellationToken);

			return View("~/Views/AM/Object/SoftwareProfile.cshtml", viewModel);
		}


		[HttpPost]
		public ActionResult SoftwareProfilePost(ObjectSoftwareProfileViewModel viewModel)
		{
			// The client sends exceptions as serialized JSON, so they are parsed here and kept on
			// the view model, which lets a failed save redisplay them.
			viewModel.Exceptions = JsonConvert.DeserializeObject<List<ViewModels.SoftwareProfileException>>(viewModel.ExceptionsJson);
			var dbActionExceptions = viewModel.Exceptions.Select(exception => new Mimerex.API.AM.Model.SoftwareProfileException { ProductId = exception.ProductId, PresenceId = exception.PresenceId }).ToList();
			var objectIds = viewModel.ObjectIds.ToIntList(',');

			try
			{
				// Any failure from the profile update is shown as a form-level error instead of
				// propagating.
				Mimerex.API.AM.SoftwareProfile.Set(objectIds, viewModel.AllAllowed, viewModel.SoftwareProfileId, dbActionExceptions);
			}
			catch(Exception e)
			{
				ModelState.AddModelError("", e.Message);
				// The popup flag comes from the posted model, so a form opened outside a popup is
				// redisplayed the same way.
				ViewBag.isPopup = viewModel.IsPopup;
				ViewBag.NoNav = true;
				ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
				ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/software-profile");

				return View("~/Views/AM/Object/SoftwareProfile.cshtml", viewModel);
			}

			if(viewModel.IsPopup)
			{
				return RedirectToAction("Index", "PopupEmpty", new { version = "softwareProfile", query = true });
			}
			else
			{
				// With several objects, the detail page opened is that of the first id in the
				// posted list.
				return RedirectToAction("Index", "Object", new { id = objectIds.First(), tab = "software" });
			}
		}


		public ActionResult AddProducts()
		{
			// The picker is opened in software-exception mode and returned as a partial for
			// embedding in the profile dialog.
			var viewModel = new AddProductModel(AddProductType.SoftwareException);
			ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/software-profiles/detail/products/products-products");

			return PartialView("~/Views/SWProfile/_AddProduct.cshtml", viewModel);
		}


		[HttpGet]
		public ActionResult EditLogNote(int objectId, int noteId = 0)
		{
			ObjectNoteViewModel viewModel;

			// A note id of 0 (the default) means a new note bound to the given object; otherwise
			// the stored note is loaded.
			if(noteId != 0)
			{
				var note = noticeService.GetById(noteId);
				viewModel = ObjectNoteMapper.ToObjectNoteViewModel(note);
			}
			else
			{
				viewModel = new ObjectNoteViewModel(objectId);
			}

			ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/diary");
			ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);

			return View("~/Views/AM/Object/ObjectLogNote.cshtml", viewModel);
		}


		[HttpPost]
		public ActionResult EditLogNote(ObjectNoteViewModel viewModel)
		{
			// Subject is required and capped at 255 characters; text is optional but capped at
			// 30000.
			if(string.IsNullOrEmpty(viewModel.Subject))
			{
				ModelState.AddModelError("Subject", Localization.FillInThisField);
			}
			else if(viewModel.Subject.Length > 255)
			{
				ModelState.AddModelError("Subject", string.Format(Localization.StringMaxLength, Localization.Subject, 255));
			}

			if(!string.IsNullOrEmpty(viewModel.Text) && viewModel.Text.Length > 30000)
			{
				ModelState.AddModelError("Text", string.Format(Localization.StringMaxLength, Localization.Text, 30000));
			}

			if(!viewModel.DateAndTime.Validate())
			{
				ModelState.AddModelError("DateAndTime", Localization.InvalidFormat);
			}

			if(ModelState.IsValid)
			{
				var model = viewModel.GetFromViewModel();
				// The note is always attributed to the signed-in person, overriding anything
				// posted.
				model.PersonId = PersonPrincipal.CurrentPersonId;

				var id = noticeService.CreateOrUpdate(model);

				// Only a positive id closes the popup; otherwise the form is shown again, with no
				// added error.
				if(id > 0)
				{
					return View("PopupEmpty");
				}
			}

			ViewBag.IsPopup = viewModel.Popup;
			ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/diary");
			ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);

			return View("~/Views/AM/Object/ObjectLogNote.cshtml", viewModel);
		}


		[HttpPost]
		public JsonResult DeleteLogNotes(IEnumerable<int> noteIds, IEnumerable<int> logIds, IEnumerable<int> historyIds, IEnumerable<int> documentIds)
		{
			// Notes, log entries, history rows and documents are deleted in one call, and success
			// is reported without checking a result.
			noticeService.DeleteObjectLogRecords(noteIds, logIds, historyIds, documentIds);

			return Json(new { error = false });
		}


		[HttpPost]
		public async Task<JsonResult> PreviewTableAsync(PreviewTableViewModel model, CancellationToken cancellationToken)
		{
			var linkedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);

			var objectPropertyValues = await objectService.GetObjectPropertiesWithValuesAsync(model.ObjectId, model.ParentObjectId, cancellationToken);
			// Property values for the object, with its parent id, are turned into grid data for
			// the client.
			return Json(GridDataResult.GetModelFromNewObjectModel(objectPropertyValues, 1));
		}
	}
}

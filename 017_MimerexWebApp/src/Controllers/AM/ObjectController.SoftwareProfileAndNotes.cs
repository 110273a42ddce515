/*
 * Handles popup actions for an object's software profile and its log notes. For the software
 * profile, one POST renders the form for the given object ids. A second POST turns the
 * JSON-encoded exception list into API exceptions and applies the profile to every id in one call,
 * re-showing the form with the error if that call throws. Log notes are loaded or started empty by
 * GET, validated and saved by POST, and deleted in bulk. A last action returns an object's
 * property values as grid data in JSON.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.AM;
using Mimerex.API.AM.Model;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Mappers.AM;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Settings;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.ViewModels;
using Mimerex.WebApp.ViewModels.AM;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Document = Mimerex.API.AM.Document;
using Mimerex.WebApp.Models.SWProfiles;

namespace Mimerex.WebApp.Controllers.AM;

public partial class ObjectController : Infrastructure.Controller
{
    [HttpPost]
    public async Task<ActionResult> SoftwareProfileAsync(string objectIds, CancellationToken cancellationToken)
    {
        // The form offers only a submit/OK command and shows as a popup without navigation.
        // SoftwareProfilePost sets these same values again when it re-renders after an error.
        ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.OnlySubmitOk);
        ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/software-profile");
        ViewBag.isPopup = true;
        ViewBag.NoNav = true;

        var model = await ObjectSoftwareProfileViewModel.CreateAsync(objectsService, objectIds, cancellationToken);
        return View("~/Views/AM/Object/SoftwareProfile.cshtml", model);
    }

    [HttpPost]
    public ActionResult SoftwareProfilePost(ObjectSoftwareProfileViewModel viewModel)
    {
        // Exceptions arrive as one JSON string field. They are deserialized and stored back on the
        // view model so the error path can render them again.
        viewModel.Exceptions = JsonConvert.DeserializeObject<List<ViewModels.SoftwareProfileException>>(viewModel.ExceptionsJson);
        var exceptions = viewModel.Exceptions
            .Select(exception => new API.AM.Model.SoftwareProfileException()
            {
                ProductId = exception.ProductId,
                PresenceId = exception.PresenceId
            })
            .ToList();
        var objectIds = viewModel.ObjectIds.ToIntList();

        try
        {
            // A single call applies the all-allowed flag, the chosen profile and the same
            // exception list to every selected object.
            SoftwareProfile.Set(objectIds, viewModel.AllAllowed, viewModel.SoftwareProfileId, exceptions);
        }
        catch (System.Exception ex)
        {
            // Any failure becomes a model-wide error. ViewBag is rebuilt because this request has
            // not set it, and the popup flag comes from the posted model.
            ModelState.AddModelError("", ex.Message);
            ViewBag.isPopup = viewModel.IsPopup;
            ViewBag.NoNav = true;
            ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/software-profile");
            return View("~/Views/AM/Object/SoftwareProfile.cshtml", viewModel);
        }

        if (viewModel.IsPopup)
            return RedirectToAction("Index", "PopupEmpty", new { popup = "softwareProfile", refresh = true });

        // Outside a popup the user lands on the software tab of the first selected object, so this
        // path needs a non-empty id list.
        return RedirectToAction("Index", "Object", new { id = objectIds.First(), tab = "software" });
    }

    public ActionResult AddProducts()
    {
        var model = new AddProductModel(AddProductType.SoftwareException);
        ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/software-profiles/detail/products/products-products");
        return PartialView("~/Views/SWProfile/_AddProduct.cshtml", model);
    }

    [HttpGet]
    public ActionResult EditLogNote(int objectId, int noteId = 0)
    {
        ObjectNoteViewModel viewModel;
        // A noteId of 0, the default, means a new note tied to objectId. Any other value loads the
        // existing note, and objectId is then not used.
        if(noteId != 0)
        {
            var note = noticeService.GetById(noteId);
            viewModel = ObjectNoteMapper.ToObjectNoteViewModel(note);
        }
        else
            viewModel = new ObjectNoteViewModel(objectId);

        ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/diary");
        ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.OnlySubmitOk);

        return View("~/Views/AM/Object/ObjectLogNote.cshtml", viewModel);
    }

    [HttpPost]
    public ActionResult EditLogNote(ObjectNoteViewModel viewModel)
    {
        // Subject is required and limited to 255 characters. Text may be empty but is capped at
        // 30000.
        if (string.IsNullOrEmpty(viewModel.Subject))
            ModelState.AddModelError(nameof(viewModel.Subject), Localization.FillInThisField);
        else if (viewModel.Subject.Length > 255)
            ModelState.AddModelError(nameof(viewModel.Subject), string.Format(Localization.StringMaxLength, Localization.Subject, 255));

        if (!string.IsNullOrEmpty(viewModel.Text) && viewModel.Text.Length > 30000)
            ModelState.AddModelError(nameof(viewModel.Text), string.Format(Localization.StringMaxLength, Localization.Text, 30000));

        if (!viewModel.DateAndTime.Validate())
            ModelState.AddModelError(nameof(viewModel.DateAndTime), Localization.InvalidFormat);

        if (ModelState.IsValid)
        {
            var viewmodel = viewModel.GetFromViewModel();
            // The author is always the signed-in person, replacing whatever person the posted
            // model carried.
            viewmodel.PersonId = PersonPrincipal.CurrentPersonId;

            var result = noticeService.CreateOrUpdate(viewmodel);

            // Only a positive result counts as saved and closes the popup. Otherwise the form is
            // shown again with the posted values, even when validation passed.
            if (result > 0)
                return View("PopupEmpty");
        }

        ViewBag.IsPopup = viewModel.Popup;
        ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/diary");
        ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.OnlySubmitOk);

        return View("~/Views/AM/Object/ObjectLogNote.cshtml", viewModel);
    }

    [HttpPost]
    public JsonResult DeleteLogNotes(IEnumerable<int> noteIds, IEnumerable<int> logIds, IEnumerable<int> historyIds, IEnumerable<int> documentIds)
    {
        noticeService.DeleteObjectLogRecords(noteIds, logIds, historyIds, documentIds);
        return Json(new { realFailures = false });
    }

    [HttpPost]
    public async Task<JsonResult> PreviewTableAsync(PreviewTableViewModel model, CancellationToken cancellationToken)
    {
        using var combinedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);
        var properties = await objectService.GetObjectPropertiesWithValuesAsync(model.ObjectId, model.ParentObjectId, cancellationToken);
        return Json(GridDataResult.GetModelFromNewObjectModel(properties, 1));
    }
}

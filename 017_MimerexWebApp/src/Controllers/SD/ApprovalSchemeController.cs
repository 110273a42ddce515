/*
 * Serves the service desk administration pages and AJAX endpoints for approval schemes and their
 * items. Views load and save data through static methods on the scheme and item models, and the
 * injected commands service builds the navigation commands placed in ViewBag. Pages that change a
 * scheme first call CanBeEditedOrDeleted: the GET pages throw a 403 for a locked scheme, while
 * item editing reports it as a model error in the partial view. The bulk POST actions take raw id
 * strings, pass them on and answer Json(1). SuggestAll feeds an autocomplete field in two modes,
 * searching by text or resolving stored ids.
 */
using System;
using System.Collections.Generic;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.ApprovalSchemes;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Microsoft.AspNetCore.Mvc;
using Controller = Mimerex.WebApp.Infrastructure.Controller;

namespace Mimerex.WebApp.Controllers.SD
{
    /// <summary>
    /// SuggestAll opts out of this class-level rule through OverrideAuthorization, so it is the one
    /// action reachable without these roles and modules.
    /// </summary>
    [AccessAuthorize(Roles = "Administrator,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
    public class ApprovalSchemeController : Infrastructure.Controller
    {
        private readonly ICommandsWrapperService _commandsWrapperService;

        public ApprovalSchemeController(ICommandsWrapperService commandsWrapperService)
            : base("approvalSchemes", AppIds.Admin)
        {
            _commandsWrapperService = commandsWrapperService;
        }

        public ActionResult Index(int id)
        {
            ApprovalSchemeModel approvalScheme = ApprovalSchemeModel.GetApprovalScheme(id);

            // Navigation is set only for a scheme with a positive id, and the number of processes
            // using the scheme goes to the command set.
            if (approvalScheme.General.iApprovalSchemaId > 0)
            {
                ViewBag.Navigation = _commandsWrapperService.SetCommands(
                    CommandsForPage.ApprovalSchemeDetail, approvalScheme.General.iApprovalSchemaId, approvalScheme.UsedInProcesses.Count, null);
            }

            ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/approval-scheme/detail");

            return View(approvalScheme);
        }

        public ActionResult Detail(int id)
        {
            // An id of zero or below returns an empty body instead of the detail partial.
            if (id > 0)
            {
                return PartialView("~/Views/ApprovalScheme/_Detail.cshtml", ApprovalSchemeModel.GetApprovalScheme(id));
            }
            else
            {
                return new EmptyResult();
            }
        }

        public ActionResult Create()
        {
            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk, null, null, null);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/approval-scheme/create-approval-scheme");

            // Creation reuses the Edit view with a new schema, so the POST Edit treats an
            // iApprovalSchemaId of 0 as a new scheme.
            return View("Edit", tApprovalSchema.NewSchema());
        }

        public ActionResult Edit(int id)
        {
            if (!ApprovalSchemeModel.CanBeEditedOrDeleted(id))
            {
                throw new CustomHttpException(System.Net.HttpStatusCode.Forbidden, Localization.SchemeIsLocked);
            }

            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk, null, null, null);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/approval-scheme/detail/edit");

            return View(ApprovalSchemeModel.GetGeneralApprovalScheme(id));
        }

        [HttpPost]
        public ActionResult Edit(tApprovalSchema model, bool isPopup)
        {
            // Both checks can fire. A null name skips this one because the lifted comparison of
            // null with 255 is false, and then gets FillInThisField below. A 300-character name
            // gets only the length error.
            if (model.sApprovalSchema?.Length > 255)
            {
                ModelState.AddModelError(nameof(tApprovalSchema.sApprovalSchema),
                    string.Format(Localization.StringMaxLength, string.Empty, 255));
            }
            if (string.IsNullOrEmpty(model.sApprovalSchema))
            {
                ModelState.AddModelError(nameof(tApprovalSchema.sApprovalSchema), Localization.FillInThisField);
            }

            if (ModelState.IsValid)
            {
                // Both redirects below read model.iApprovalSchemaId after this save.
                ApprovalSchemeModel.CreateOrUpdateGeneral(model);

                if (isPopup)
                {
                    return RedirectToAction("Index", "PopupEmpty",
                        new { id = model.iApprovalSchemaId, objectType = "approvalScheme", suggestId = "approvalschemesuggest" });
                }
                // The controller name is derived by stripping "Controller", giving
                // "ApprovalScheme", so a rename of the class keeps the route in step.
                return RedirectToAction(nameof(ApprovalSchemeController.Index), nameof(ApprovalSchemeController).Replace(nameof(Controller), ""), new { id = model.iApprovalSchemaId});
            }

            // On failure the form is rendered again. The help page is chosen by whether the model
            // is new (id 0) or existing.
            ViewBag.NoNav = true;
            if (model.iApprovalSchemaId == 0)
            {
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/approval-scheme/create-approval-scheme");
            }
            else
            {
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/approval-scheme/detail/edit");
            }
            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk, null, null, null);
            ViewBag.isPopup = isPopup;

            return View(model);
        }

        [HttpPost]
        public ActionResult MoveItems(bool down, string ids)
        {
            // The ids string is handed on unparsed, and the reply is always Json(1).
            ApprovalItemModel.MoveItems(down, ids);
            return Json(1);
        }

        public ActionResult ApprovalItems(int id)
        {
            if (!ApprovalSchemeModel.CanBeEditedOrDeleted(id))
            {
                throw new CustomHttpException(System.Net.HttpStatusCode.Forbidden, Localization.SchemeIsLocked);
            }

            // The commands receive the scheme id as serialized JSON, starting with no items
            // selected and editing hidden.
            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.ApprovalItems,
                Newtonsoft.Json.JsonConvert.SerializeObject(new ApprovalItemsHelper() { ApprovalSchemeId = id, SelectedCount = 0, ShowEdit = false }), null, null);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/approval-scheme/detail/approval-scheme-items");

            return View(new ApprovalItemsModel(id, tApprovalSchema.GetSchemaById(id).sApprovalSchema));
        }

        public ActionResult EditApprovalItem(int selectedApprovalItemId, int schemeId)
        {
            // The item is loaded before the lock check, so a locked scheme still renders the form,
            // with a model-level SchemeIsLocked error.
            tApprovalSchemaItem model = ApprovalItemModel.GetItem(selectedApprovalItemId, schemeId);

            if (!ApprovalSchemeModel.CanBeEditedOrDeleted(schemeId))
            {
                ModelState.AddModelError(string.Empty, Localization.SchemeIsLocked);
            }

            ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/approval-scheme/detail/approval-scheme-items");

            return PartialView("~/Views/ApprovalScheme/_EditApprovalItem.cshtml", model);
        }

        [HttpPost]
        public ActionResult DeleteApprovalSchemes(string ids)
        {
            ApprovalSchemeModel.DeleteSchemes(ids);
            return Json(1);
        }

        [HttpPost]
        public ActionResult DeleteApprovalSchemeItems(string ids, string orders)
        {
            ApprovalItemModel.DeleteItems(ids, orders);
            return Json(1);
        }

        public ActionResult ApprovalItemsHaveHistory(string ids)
        {
            return Json(ApprovalItemModel.ApprovalItemsHaveHistory(ids));
        }

        [HttpPost]
        public ActionResult CopySchemes(string ids)
        {
            ApprovalSchemeModel.CopySchemes(ids);
            return Json(1);
        }

        [HttpPost]
        public ActionResult ReplaceScheme(string id)
        {
            ApprovalSchemeModel.ReplaceScheme(id);
            return Json(1);
        }

        [HttpPost]
        public ActionResult EditApprovalItem(tApprovalSchemaItem model)
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/approval-scheme/detail/approval-scheme-items");

            // This check comes before any validation, so a locked scheme returns the form with
            // only the lock error.
            if (!ApprovalSchemeModel.CanBeEditedOrDeleted(model.liApprovalSchemaItemApprovalSchemaId))
            {
                ModelState.AddModelError(string.Empty, Localization.SchemeIsLocked);
                return PartialView("~/Views/ApprovalScheme/_EditApprovalItem.cshtml", model);
            }

            if (model.ApprovalItemType == "Custom")
            {
                // IsCustomItem is set so the returned form shows the custom name field that holds
                // the error.
                if (model.sCustom?.Length > 255)
                {
                    model.IsCustomItem = true;
                    ModelState.AddModelError(nameof(tApprovalSchemaItem.sCustom),
                        String.Format(Resources.Localization.StringMaxLength, string.Empty, 255));
                }
            }
            if(model.nExpirationHours != null)
            {
                // The nullable value is cast to double; a value that overflowed to infinity during
                // binding is rejected with the number-format message.
                if(Double.IsInfinity((double)model.nExpirationHours))
                {
                    ModelState.AddModelError(nameof(tApprovalSchemaItem.nExpirationHours),
                        Localization.InsertNumberInFormat);
                }
            }
            if (string.IsNullOrEmpty(model.ApprovalItemType))
            {
                // The key "approvalType" is not a model property, so the view must show this error
                // under that name.
                ModelState.AddModelError("approvalType", Localization.ChooseApprovalItemType);
            }
            if (ModelState.IsValid)
            {
                // This runs only once the earlier errors are clear. It fails for a Group item with
                // no role, or for any item whose role id is 0; a Custom item with role 0 fails
                // here too.
                if ((model.ApprovalItemType == "Group" && !model.liApprovalSchemaItemAuthorityRoleId.HasValue) || (model.liApprovalSchemaItemAuthorityRoleId.HasValue && model.liApprovalSchemaItemAuthorityRoleId.Value==0))
                {
                    model.IsGroupItem = true;
                    ModelState.AddModelError(nameof(tApprovalSchemaItem.liApprovalSchemaItemAuthorityRoleId), Localization.ChooseGroup);
                    return PartialView("~/Views/ApprovalScheme/_EditApprovalItem.cshtml", model);
                }
                // A Custom item with an empty name passes the length check above and is caught
                // here.
                if (model.ApprovalItemType == "Custom" && string.IsNullOrEmpty(model.sCustom))
                {
                    model.IsCustomItem = true;
                    ModelState.AddModelError(nameof(tApprovalSchemaItem.sCustom), Localization.ChooseNameOfCustomApprovalStep);
                    return PartialView("~/Views/ApprovalScheme/_EditApprovalItem.cshtml", model);
                }

                ApprovalItemModel.CreateOrUpdate(model);
                // Success sends 204 with no body. Any HTML reply from this action is therefore the
                // form returned with errors.
                return StatusCode(Microsoft.AspNetCore.Http.StatusCodes.Status204NoContent);
            }
            // The early returns above set the display flags by hand, so on this path they are
            // rebuilt from the item type before the form is re-rendered.
            model.SetByApprovalItemType();
            return PartialView("~/Views/ApprovalScheme/_EditApprovalItem.cshtml", model);
        }

        [OverrideAuthorization]
        public JsonResult SuggestAll(SuggestQueryModel model)
        {
            if (model.Type == "suggestion")
            {
                var outData = new List<tApprovalSchema.SuggestApprovalSchemaModel>();

                // Each match is turned into a suggest model, in the order returned.
                var outValues = tApprovalSchema.SuggestApprovalSchema(model.Query);
                foreach (var val in outValues)
                {
                    outData.Add(val.GetSuggestModel());
                }

                return Json(outData);
            }

            if (model.Type == "value")
            {
                var outData = new List<tApprovalSchema.SuggestApprovalSchemaModel>();
                if (!string.IsNullOrEmpty(model.Query))
                {
                    // Query is split on the first character of Delimiter. With "3,x,0,7" and ",",
                    // schemes 3 and 7 are returned. Entries that are non-numeric or not positive
                    // are skipped, and a repeated id appears twice.
                    var projectIds = model.Query.Split(model.Delimiter[0], StringSplitOptions.None);

                    foreach (string projectId in projectIds)
                    {
                        tApprovalSchema suggestData = null;

                        int id = 0;
                        if (int.TryParse(projectId, out id) && id > 0)
                        {
                            suggestData = tApprovalSchema.GetSchemaById(id);
                            outData.Add(suggestData.GetSuggestModel());
                        }
                    }
                }

                return Json(outData);
            }

            // A Type other than "suggestion" or "value" ends in a 500 with an empty message.
            throw new CustomHttpException(System.Net.HttpStatusCode.InternalServerError, "");
        }
    }
}

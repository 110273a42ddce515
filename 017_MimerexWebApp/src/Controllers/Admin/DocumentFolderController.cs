/*
 * Serves the admin forms for document folders and for the access rights on each folder. The GET
 * actions build a view model, loaded from storage when an id is given and empty otherwise, and
 * return a partial form. The POST actions record validation errors in ModelState and send the same
 * partial back with those errors, or they save the data and return Json(1). The delete actions
 * take a comma-separated id string. Every lookup and write goes through one DocumentFolderModel
 * that the controller creates itself.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Admin.DocumentFolders;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.ViewModels.Admin;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Linq;

namespace Mimerex.WebApp.Controllers.Admin
{
    /// <summary>
    /// Only the listed roles, together with the AM module combination, pass the AccessAuthorize
    /// check for these actions.
    /// </summary>
    [AccessAuthorize(Roles = "Administrator, SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
    public class DocumentFolderController : Infrastructure.Controller
    {
        /// <summary>
        /// The controller creates this in its constructor and does not receive it through
        /// dependency injection, so each controller instance has its own copy.
        /// </summary>
        private readonly DocumentFolderModel documentFolderModel;
        private readonly ICommandsWrapperService commandsWrapperService;

        public DocumentFolderController(ICommandsWrapperService commandsWrapperService) : base("documentFolders", AppIds.Admin)
        {
            this.commandsWrapperService = commandsWrapperService;
            documentFolderModel = new DocumentFolderModel();
        }

        public ActionResult Edit(int? id)
        {
            // A null id gives an empty view model, and the POST action later hands it to
            // CreateOrUpdateDocumentFolder.
            EditDocumentFolderViewModel viewModel = id.HasValue ? documentFolderModel.ToEditDocumentFolderViewModel(id.Value) : new EditDocumentFolderViewModel();
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/document-folders/document-folder");
            return PartialView("~/Views/Admin/DocumentFolders/_EditDocumentFolder.cshtml", viewModel);
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Edit(EditDocumentFolderViewModel model)
        {
            // The ?. operator makes a null name skip this length check, and the empty check below
            // handles null instead. A 300-character name gets the length error and still goes
            // through the duplicate check.
            if (model.Name?.Length > 255)
            {
                // The first format argument is left empty, and 255 fills the second placeholder.
                ModelState.AddModelError("Name", string.Format(Localization.StringMaxLength, string.Empty, 255));
            }

            // The duplicate lookup runs only when the name is non-empty, so IsNameAlreadyUsed
            // never receives null or an empty string.
            if (string.IsNullOrEmpty(model.Name))
            {
                ModelState.AddModelError("Name", Localization.FillInThisField);
            }
            else if (documentFolderModel.IsNameAlreadyUsed(model.id, model.Name))
            {
                ModelState.AddModelError("Name", Localization.DocumentFolderNameAlreadyUsed);
            }

            // The help link has to be set again here because ViewBag does not carry over from the
            // GET request. The client can tell this HTML reply apart from the Json(1) that signals
            // success.
            if (!ModelState.IsValid)
            {
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/document-folders/document-folder");
                return PartialView("~/Views/Admin/DocumentFolders/_EditDocumentFolder.cshtml", model);
            }

            documentFolderModel.CreateOrUpdateDocumentFolder(model);
            return Json(1);
        }

        [HttpPost]
        public ActionResult Delete(string ids)
        {
            // int.Parse throws on any empty or non-numeric entry, so input such as "1,,2" or an
            // empty string fails the whole request. Duplicate ids are passed on unchanged.
            var intIds = ids.Split(',').Select(int.Parse);
            var exceptionDocumentFolders = documentFolderModel.DeleteDocumentFolder(intIds);

            // Any count above zero produces one general failure message, and the reply does not
            // say which folders could not be deleted.
            if (exceptionDocumentFolders > 0)
            {
                return Json(new { success = false, message = Localization.CantDeleteItemsFromDatabase });
            }

            return Json(new { success = true });
        }

        public ActionResult FolderRights(int id)
        {
            DocumentFolderRightViewModel viewModel = new DocumentFolderRightViewModel(id);
            viewModel.DocumentFolderName = documentFolderModel.GetDocumentFolderNameById(id);
            // The navigation commands come from the wrapper service, keyed to the rights index
            // page.
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.DocumentFolderRightsIndex);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/document-folders/document-folder/security-list");
            return View("~/Views/Admin/DocumentFolders/DocumentFolderRights/Index.cshtml", viewModel);
        }

        public ActionResult EditFolderRight(int documentFolderId, int? folderRightId)
        {
            // documentFolderId comes from the request and overwrites any value the loaded right
            // held, so the form is always tied to the folder in the URL.
            EditDocumentFolderRightViewModel viewModel = folderRightId.HasValue ? documentFolderModel.ToEditDocumentFolderRightViewModel(folderRightId.Value) : new EditDocumentFolderRightViewModel();
            viewModel.DocumentFolderId = documentFolderId;
            viewModel.FolderName = documentFolderModel.GetDocumentFolderNameById(documentFolderId);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/document-folders/document-folder/security-list/security-modify");
            return PartialView("~/Views/Admin/DocumentFolders/DocumentFolderRights/_EditFolderRight.cshtml", viewModel);
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult EditFolderRight(EditDocumentFolderRightViewModel model)
        {
            // When the posted MemberId equals the stored PersonId or RoleId, the member has not
            // changed, so both TransformMemberId and the duplicate-assignment check are skipped.
            // For example, PersonId 5 with MemberId 5 keeps the model as posted, while MemberId 7
            // sends it through TransformMemberId.
            bool sameMemberIdOnUpdate = model.PersonId == model.MemberId || model.RoleId == model.MemberId;
            model = !sameMemberIdOnUpdate ? documentFolderModel.TransformMemberId(model) : model;

            // After the transform, the right must name either a person or a role.
            if (model.PersonId == null && model.RoleId == null)
            {
                ModelState.AddModelError("MemberId", Localization.FillInThisField);
            }
            else if (!sameMemberIdOnUpdate && documentFolderModel.IsRoleOrPersonAlreadyAssigned(model.id, model.DocumentFolderId, model.RoleId, model.PersonId))
            {
                ModelState.AddModelError("MemberId", Localization.AlreadyExistingFolderRights);
            }

            if (!ModelState.IsValid)
            {
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/document-folders/document-folder/security-list/security-modify");
                return PartialView("~/Views/Admin/DocumentFolders/DocumentFolderRights/_EditFolderRight.cshtml", model);
            }

            documentFolderModel.CreateOrUpdateFolderRight(model);
            return Json(1);
        }

        [HttpPost]
        public ActionResult DeleteFolderRight(string ids)
        {
            // This action does not report failures the way Delete does. Once the ids parse, the
            // reply is Json(1) whatever DeleteFolderRight does.
            var intIds = ids.Split(',').Select(int.Parse);
            documentFolderModel.DeleteFolderRight(intIds);

            return Json(1);
        }
    }
}

/*
 * Takes scan files in three steps that share one temporary store directory. Upload saves every
 * posted file under a newly generated directory id and returns that id as JSON. PreLoad is then
 * called with that id and a parent object id, and builds a popup view describing the scans. Load
 * receives the posted view model and imports the scans from the same store. The directory id is
 * the only state carried between the calls, so PreLoad and Load find nothing to work with unless
 * Upload ran first for that id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.ViewModels.AM;
using Controller = Mimerex.WebApp.Infrastructure.Controller;

namespace Mimerex.WebApp.Controllers.AM
{
    [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
    public class LoadScanController : Controller
    {
        private readonly IObjectRepository objectRepository;
        private readonly ITemporaryDocumentsStore temporaryDocumentsStore;
        private readonly ICommandsWrapperService commandsWrapperService;

        public LoadScanController(IObjectRepository objectRepository, ITemporaryDocumentsStore temporaryDocumentsStore,
            ICommandsWrapperService commandsWrapperService) : base("", AppIds.AM)
        {
            this.commandsWrapperService = commandsWrapperService;
            this.objectRepository = objectRepository;
            this.temporaryDocumentsStore = temporaryDocumentsStore;
        }

        /// <summary>
        /// OverrideAuthorization drops the class-level check so this attribute alone applies,
        /// limiting access to the two listed roles while still requiring the AM module; PreLoad and
        /// Load repeat the same attribute.
        /// </summary>
        [HttpPost, OverrideAuthorization, AccessAuthorize(Roles = "HwSwScanManager, AssetAdministrator", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult Upload(List<IFormFile> fileUploadInput)
        {
            // One id per request groups all files of this upload; an empty file list still returns
            // a fresh id with nothing stored under it.
            Guid directoryId = Guid.NewGuid();
            foreach (IFormFile file in fileUploadInput)
            {
                temporaryDocumentsStore.Add(directoryId, new tDocument(file), file.OpenReadStream());
            }

            return Json(directoryId);
        }

        [OverrideAuthorization, AccessAuthorize(Roles = "HwSwScanManager, AssetAdministrator", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult PreLoad(Guid directoryId, int parentObjectId)
        {
            LoadScanViewModel model = new LoadScanViewModel { ParentObjectId = parentObjectId, StoreDirectoryId = directoryId };
            model.LoadScanInfos(temporaryDocumentsStore, objectRepository);
            ViewBag.HelpUrl = Help.GetUrl("ui/objects/load-scan");
            ViewBag.isPopup = true;
            //Команда подтверждения загрузки доступна 
            //только если есть сканы, которые возможно загрузить. 
            if (model.ScanInfos.Where(i => i.Load).Any())
                ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.SubmitLoad);

            return View(model);
        }


        /// <summary>
        /// The antiforgery token must come with the form rendered by the PreLoad view, so Load
        /// cannot be posted without that page.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken, OverrideAuthorization, AccessAuthorize(Roles = "HwSwScanManager, AssetAdministrator", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult Load(LoadScanViewModel model)
        {
            // The model is bound from the posted form, and the store is the same one Upload filled
            // under the directory id.
            model.LoadScans(temporaryDocumentsStore);
            ViewBag.HelpUrl = Help.GetUrl("ui/objects/load-scan");
            ViewBag.isPopup = true;
            return View(model);
        }
    }
}

/*
 * Serves the dialog for a single icon. Create builds an edit model from a posted name, file list
 * and optional id. The GET Edit loads a stored icon through AMIconModel, and the POST Edit
 * validates and saves it. IconNameAlreadyExist lets the client look for a name clash before
 * saving. All dialog actions render the same _Edit partial, and each successful save drops the
 * cached object icons.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Admin.AMIcons;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.ViewModels.Admin;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;

namespace Mimerex.WebApp.Controllers.Admin
{
    [AccessAuthorize(Roles = "Administrator, AssetAdministrator, SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
    public class AMIconController : Infrastructure.Controller
    {
        private readonly IIconService iconService;
        private readonly IWebHostEnvironment webHostEnvironment;

        public AMIconController(IIconService iconService, IWebHostEnvironment webHostEnvironment) : base("AMIcons", Models.AppIds.Admin)
        {
            this.iconService = iconService;
            this.webHostEnvironment = webHostEnvironment;
        }

        [HttpPost]
        public ActionResult Create(string name, IEnumerable<string> files, int? id = null)
        {
            // Create does not call the service; it only wraps the posted name, file list and
            // optional id, together with the web root path, so the partial can render a dialog for
            // an icon that is not yet saved.
            AMIconEditViewModel viewModel = new AMIconEditViewModel(name, files, id, webHostEnvironment.WebRootPath);

            ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/asset-management/am-icons/icon");
            return PartialView("~/Views/Admin/AMIcon/_Edit.cshtml", viewModel);
        }

        public ActionResult Edit(int? id)
        {
            // Expects an id to be supplied; AMIconModel loads the icon through the service and
            // then builds the same view model type that Create produces.
            AMIconModel iconModel = new AMIconModel(iconService, id.Value);
            AMIconEditViewModel viewModel = iconModel.GetViewModel(webHostEnvironment.WebRootPath);

            ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/asset-management/am-icons/icon");
            return PartialView("~/Views/Admin/AMIcon/_Edit.cshtml", viewModel);
        }

        public ActionResult IconNameAlreadyExist(string name)
        {
            tblIcon foundObject = this.iconService.GetByName(name);
            // Returns the id of the icon already holding the name, or 0 when no icon has it; for
            // example, a name held by icon 12 yields 12.
            int iconID = foundObject != null ? foundObject.intIconId : 0;
            return Json(iconID);
        }

        [HttpPost]
        public ActionResult Edit(AMIconEditViewModel model)
        {
            ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/asset-management/am-icons/icon");

            // Name is the only field checked here, and the error is keyed to "Name" so the
            // re-rendered partial can show it beside that field.
            if (string.IsNullOrEmpty(model.Name)) 
            {
                this.ModelState.AddModelError("Name", Resources.Localization.FillInThisField);
            }

            int returnVal;
            if (this.ModelState.IsValid)
            {
                var dbModel = model.ToDbModel();
                returnVal = this.iconService.CreateOrUpdate(dbModel);

                // The cached object icons are dropped after every save so later reads see the new
                // or changed icon.
                Infrastructure.CacheParams.ObjectIcons.InvalidateCache();
            }
            else
            {
                // On a validation error the response is partial HTML rather than JSON, so the
                // caller has to handle both response shapes.
                return PartialView("~/Views/Admin/AMIcon/_Edit.cshtml", model);
            }

            // returnVal is whatever CreateOrUpdate returned for the saved record.
            return Json(returnVal);
        }
    }
}

/*
 * Lets administrators edit and delete print report templates. The GET Edit loads a model by id and
 * adds the barcode kinds from the templates service. The POST Edit validates the posted model,
 * runs Execute, and redirects on success. On a validation or execution failure it reloads the
 * attachment list and barcode kinds, then shows the same view again. Delete goes through a
 * comma-separated id list and removes each template the service does not report as in use.
 */
using System;

using Microsoft.AspNetCore.Mvc;

using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;

namespace Mimerex.WebApp.Controllers.Admin
{
    /// <summary>
    /// Only the listed roles can reach these actions, and only when the AM module combination is
    /// present.
    /// </summary>
    [AccessAuthorize(Roles = "Administrator,AssetAdministrator,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
    public class PrintReportTemplateController : Infrastructure.Controller
    {
        private readonly IPrintReportTemplatesService printReportTemplatesService;
        private readonly ICommandsWrapperService commandsWrapperService;
        private const string EditHelpUrl = "ui/administration/asset-management/print-report-templates/edit-template";

        #region constructor

        public PrintReportTemplateController(IPrintReportTemplatesService printReportTemplatesService, ICommandsWrapperService commandsWrapperService) : base("printReportTemplates", AppIds.Admin)
        {
            this.commandsWrapperService = commandsWrapperService;
            this.printReportTemplatesService = printReportTemplatesService;
        }

        #endregion

        public ActionResult Edit(int id)
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk, null, null);
            ViewBag.HelpUrl = Help.GetUrl(EditHelpUrl);

            var model = PrintReportTemplateEditModel.GetById(id);
            // The view needs the barcode kinds, so they are added to the model each time it is
            // rendered, including on the failure paths below.
            model.FillBarcodeKinds(printReportTemplatesService.GetBarcodeKinds());

            return View(model);
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Edit(PrintReportTemplateEditModel model, bool isPopup)
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk, null, null);
            ViewBag.isPopup = isPopup;
            ViewBag.HelpUrl = Help.GetUrl(EditHelpUrl);
            ViewBag.NoNav = true;

            // Validate writes its errors into ModelState, so the IsValid check that follows also
            // covers the model's own rules.
            model.Validate(this.ModelState);

            if (!this.ModelState.IsValid)
            {
                // An explicit view path is used because the posted model has to be rendered with
                // its attachment list and barcode kinds restored.
                model.ReloadAttachmentsList();
                model.FillBarcodeKinds(printReportTemplatesService.GetBarcodeKinds());

                return View("~/Views/PrintReportTemplate/Edit.cshtml", model);
            }

            try
            {
                // Any exception from Execute becomes a model-level error under the empty key, and
                // its message appears on the redisplayed form.
                model.Execute();
            }
            catch (Exception ex)
            {
                model.ReloadAttachmentsList();
                model.FillBarcodeKinds(printReportTemplatesService.GetBarcodeKinds());

                this.ModelState.AddModelError("", ex.Message);
                return View("~/Views/PrintReportTemplate/Edit.cshtml", model);
            }
            // Popup edits go to PopupEmpty with the template id and popup type, while normal edits
            // go back to the template list.
            if (isPopup)
                return RedirectToAction("Index", "PopupEmpty", new { id = model.id, popupType = "printReportTemplates" });
            else
                return RedirectToAction("Index", "PrintReportTemplates");
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Delete(string itemsId)
        {
            var result = true;
            try
            {
                // Entries that are not numbers are skipped silently. An empty string yields one
                // unparsable entry, so nothing is deleted and result stays true.
                foreach (var id in itemsId.Split(','))
                {
                    int templateId;
                    if (Int32.TryParse(id, out templateId))
                    {
                        // A template in use is kept and result becomes false, but the loop
                        // continues. For "3,5" with 5 in use, template 3 is deleted and false is
                        // returned.
                        if (!printReportTemplatesService.IsUsed(templateId))
                            printReportTemplatesService.Delete(templateId);
                        else
                            result = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a null itemsId, returns a 500 with the message. Templates
                // deleted earlier in the loop stay deleted.
                return StatusCode(500, ex.Message);
            }
            return Json(new { result });
        }
    }
}

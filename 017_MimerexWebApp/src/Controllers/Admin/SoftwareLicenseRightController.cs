/*
 * Serves the admin dialog for software license rights to users in the Administrator or
 * SettingsManager role with the AM module. Create and Edit(id) render one shared partial edit
 * view, with a new model or one loaded by id. The POST Edit validates and saves the model. Remove
 * deletes every right named in a comma-separated id list.
 */
using System;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Microsoft.AspNetCore.Mvc;

namespace Mimerex.WebApp.Controllers.Admin
{
    [AccessAuthorize(Roles = "Administrator,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
    public class SoftwareLicenseRightController : Infrastructure.Controller
    {
        private const string EditHelpUrl = "ui/administration/asset-management/software-licenses-security/item";

        public SoftwareLicenseRightController() : base("softwareLicenseSecurity", AppIds.Admin)
        {
        }

        public ActionResult Create()
        {
            var model = new SoftwareLicenseRightModel();
            ViewBag.HelpUrl = Infrastructure.Help.GetUrl(EditHelpUrl);
            return PartialView("~/Views/SoftwareLicenseSecurity/_EditSoftwareLicenseRight.cshtml", model);
        }

        public ActionResult Edit(int id)
        {
            var model = SoftwareLicenseRightModel.Get(id);
            ViewBag.HelpUrl = Infrastructure.Help.GetUrl(EditHelpUrl);
            return PartialView("~/Views/SoftwareLicenseSecurity/_EditSoftwareLicenseRight.cshtml", model);
        }

        [HttpPost]
        public ActionResult Edit(SoftwareLicenseRightModel model)
        {
            // A MemberId of zero or less counts as unset, so the form comes back with a
            // required-field error on that field.
            if (model.MemberId <= 0)
                ModelState.AddModelError("MemberId", Resources.Localization.FillInThisField);

            if (ModelState.IsValid)
            {
                model.CreateOrUpdate();
                // A save returns JSON 1 rather than markup, so the caller can tell a saved result
                // from a re-rendered form.
                return Json(1);
            }
            ViewBag.HelpUrl = Infrastructure.Help.GetUrl(EditHelpUrl);
            return PartialView("~/Views/SoftwareLicenseSecurity/_EditSoftwareLicenseRight.cshtml", model);
        }

        [HttpPost]
        public ActionResult Remove(string itemsId)
        {
            try
            {
                var ids = itemsId.Split(',');
                foreach (var id in ids)
                {
                    // Pieces that don't parse as integers are skipped: "3,,x,5" deletes only 3 and
                    // 5.
                    if (int.TryParse(id, out var rightId))
                    {
                        Models.Database.LicRight.Delete(rightId);
                    }
                }
            }
            catch (Exception ex)
            {
                // Rights deleted before the failure stay deleted; only the exception message goes
                // back, with status 500.
                return StatusCode(500, ex.Message);
            }
            return new EmptyResult();
        }
    }
}

/*
 * Handles vendor companies in the AM area: creating and editing them, showing an address partial,
 * deleting, replacing one company with another, and answering autocomplete requests. Edit, Delete
 * and Replace work through the company service and then redirect to the PopupEmpty Index action.
 * That redirect carries the Company suggest-field type and a company id. SuggestCompany serves two
 * request types: a filtered list for typed text, or a single record looked up by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.ViewModels.AM;
using Localization = Mimerex.WebApp.Resources.Localization;

namespace Mimerex.WebApp.Controllers.AM
{
    // Access is governed by the listed roles and by the AM module combination passed to the custom
    // attribute.
    [AccessAuthorize(
        Roles = "AssetAdministrator,AssetManager,CanModifyLicenses",
        RequiredModules = Infrastructure.Attributes.AccessAuthorizeAttribute.ModulesCombination.AM)]    
    #region $generated
  
    #endregion
    #region $signature
    public class CompanyController : Infrastructure.Controller
    #endregion
    {
        private readonly Service.AM.Interfaces.ICompanyService companyService;
        private readonly Service.Common.Commands.Interfaces.ICommandsWrapperService commandsWrapperService;
        #region $generated
        /// <summary>
        /// The base controller receives the controller name and the AM application id.
        /// </summary>
        public CompanyController(Service.AM.Interfaces.ICompanyService companyService
            , Service.Common.Commands.Interfaces.ICommandsWrapperService commandsWrapperService)
            : base("Company", Models.AppIds.AM)
        {
            this.commandsWrapperService = commandsWrapperService;
            this.companyService = companyService;
        }

        #region Edit

        [HttpGet]
        public ActionResult Edit(int? id, string name = null)
        {
            CompanyEditViewModel model;
            if (id.HasValue)
            {
                model = CompanyEditViewModel.Get(id.Value);
                ViewBag.HelpUrl = Help.GetUrl("ui/software/product/vendors/edit");
            }
            else
            {
                // Id 0 yields the model for a new company, and the name from the query string
                // pre-fills its name field.
                model = CompanyEditViewModel.Get(0);
                model.txtName = name;
                ViewBag.HelpUrl = Help.GetUrl("ui/software/product/new-vendor");
            }

            // The model's AddDeleteCommand value is passed along with the CompanyEdit command set.
            ViewBag.Navigation = commandsWrapperService.SetCommands(Models.Commands.CommandsForPage.CompanyEdit,
                model.AddDeleteCommand);

            return View("~/Views/AM/Company/Edit.cshtml", model);
        }

        [HttpPost]
        public ActionResult Edit(CompanyEditViewModel model)
        {
            if (string.IsNullOrEmpty(model.txtName))
            {
                ModelState.AddModelError("txtName", Localization.FillInThisField);
            }

            // The model Id is passed so that a company keeping its own name is not reported as a
            // duplicate. This check also runs when the name is empty, so both errors can appear at
            // once.
            if(companyService.IsNameUsed(model.txtName, model.Id))
            {
                ModelState.AddModelError("txtName", Localization.VendorNameExists);
            }
            
            // Adds any string-length errors to ModelState, so they count in the validity check
            // below.
            model.ValidateAllStringLength(ModelState);

            if (!ModelState.IsValid)
            {
                // The form is redisplayed with the same help link and commands that the GET action
                // would choose for a new or an existing record.
                ViewBag.IsPopup = true;

                if (model.Id == 0)
                {
                    ViewBag.HelpUrl = Help.GetUrl("ui/software/product/new-vendor");
                }
                else
                {
                    ViewBag.HelpUrl = Help.GetUrl("ui/software/product/vendors/edit");
                }
                
                ViewBag.Navigation = commandsWrapperService.SetCommands(Models.Commands.CommandsForPage.CompanyEdit,
                    model.AddDeleteCommand);

                return View("~/Views/AM/Company/Edit.cshtml", model);
            }

            // Only new records (Id 0) get a UID from the service, and this must happen before
            // CreateOrUpdate saves the model.
            if (model.Id == 0)
            {
                model.intCompanyUID = companyService.GetNewUID();
            }

            model.CreateOrUpdate();

            // Passes model.Id as it stands after CreateOrUpdate.
            return RedirectToAction("Index", "PopupEmpty", new { suggestFieldType = ViewModels.Common.SuggestViewModel.AutoRefreshSuggestFields.Company, id = model.Id });
        }
        #endregion

        public ActionResult Address(string address)
        {
            // The address arrives as a JSON string. System.Text.Json throws on malformed JSON and
            // on a null string.
            CompanyAddressViewModel model = System.Text.Json.JsonSerializer.Deserialize<CompanyAddressViewModel>(address);
            ViewBag.HelpUrl = Help.GetUrl("ui/software/product/vendors/address");

            return PartialView("~/Views/AM/Company/_Address.cshtml", model);
        }

        public ActionResult Delete(int id)
        {
            companyService.Delete(id);
            // Redirects with the deleted id, in the same way as after an edit.
            return RedirectToAction("Index", "PopupEmpty", new { suggestFieldType = ViewModels.Common.SuggestViewModel.AutoRefreshSuggestFields.Company, id = id });
        }

        public ActionResult IsUsed(int id)
        {
            bool isUsed = companyService.IsUsed(id);
            return Json(isUsed);
        }

        #region Replace

        [HttpGet]
        public ActionResult Replace(int id)
        {
            // The current name is copied into the modal model so the dialog can show which company
            // is being replaced.
            var company = companyService.GetById(id);
            var name = company.txtName;
            var model = new CompanyReplaceViewModel() { CompanyId = id, Name = name };
            ViewBag.HelpUrl = Help.GetUrl("ui/software/product/vendors/replace");
            return PartialView("~/Views/AM/Company/_ReplaceModal.cshtml", model);
        }

        [HttpPost]
        public ActionResult Replace(CompanyReplaceViewModel model)
        {
            try
            {
                // Any exception from the replace is shown as a model-level error, and the modal is
                // re-rendered with the submitted values.
                companyService.Replace(model.CompanyId, model.ReplaceWithId);
            }
            catch(Exception e)
            {
                ModelState.AddModelError("", e.Message);
                return PartialView("~/Views/AM/Company/_ReplaceModal.cshtml", model);
            }

            // Redirects with the replacement's id rather than the id of the company that was
            // replaced.
            return RedirectToAction("Index", "PopupEmpty", new { suggestFieldType = ViewModels.Common.SuggestViewModel.AutoRefreshSuggestFields.Company, id = model.ReplaceWithId });
        }
        #endregion

        public JsonResult SuggestCompany(SuggestQueryModel model, int id = 0)
        {
            if (model.Type == "suggestion")
            {
                var companies = companyService.SuggestCompany(model.Query);

                List<SuggestAccountModel> sugg = new List<SuggestAccountModel>();
                foreach (dynamic record in companies)
                {
                    // Skips the record whose id equals the id argument. With a blank query it also
                    // skips certified records. For example, with Query "" a record whose Certified
                    // is "X" is dropped, while with Query "ab" it is kept and flagged as
                    // certified.
                    if(!((id == record.id) || (string.IsNullOrWhiteSpace(model.Query) && !string.IsNullOrEmpty(record.Certified))))
                    {
                        sugg.Add(new SuggestAccountModel(record.id, record.Name, !string.IsNullOrEmpty(record.Certified)));
                    }
                }

                // When a blank query leaves nothing to show, a single NoResults row carrying the
                // search prompt is returned instead of an empty list.
                if (sugg.Any() == false && string.IsNullOrWhiteSpace(model.Query))
                {
                    return Json(new List<SuggestAccountModel>() { new SuggestAccountModel(0, Localization.EnterTextToSearchCompanies, false, Models.SuggestionRowType.NoResults) });
                }

                return Json(sugg);
            }
            if (model.Type == "value")
            {
                List<SuggestAccountModel> output = new List<SuggestAccountModel>();
                int companytId;
                // In value mode the query must parse as an integer, so "42" looks up company 42.
                // Text that does not parse, or an id with no record, yields an empty list.
                if (string.IsNullOrEmpty(model.Query)== false && int.TryParse(model.Query, out companytId))
                {
                    var record = companyService.GetById(companytId);
                    if (record != null)
                    {
                        output.Add(
                            new SuggestAccountModel(
                                record.intCompanyId, 
                                record.txtName, 
                                !string.IsNullOrEmpty(record.txtCertifiedBy),
                                Models.SuggestionRowType.Result));
                    }
                }

                return Json(output);
            }

            // Any Type other than "suggestion" or "value" ends in a 400 Bad Request.
            throw new CustomHttpException(System.Net.HttpStatusCode.BadRequest, $"Unrecognized ticket type {model.Type}");
        }
        
        #endregion
    }
}

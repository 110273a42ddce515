/*
 * Serves the admin pages for a single organization. Index and Detail render an existing record,
 * Create and the Edit GET open the shared Edit form, and the Edit POST validates the form, saves
 * it through OrganizationModel.CreateOrUpdate and redirects. Loading and saving are static calls
 * on OrganizationModel, while commandsWrapperService only builds the navigation command set placed
 * in ViewBag. Delete and Recover forward a raw id string and return no content. Address renders
 * one address partial from a JSON string.
 */
using System;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Organizations;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;

namespace Mimerex.WebApp.Controllers.Admin
{
    [AccessAuthorize(Roles = "Administrator, SettingsManager, ContactManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
    public class OrganizationController : Infrastructure.Controller
    {
        private readonly ICommandsWrapperService commandsWrapperService;

        /// <summary>
        /// The base constructor receives the "organizations" key and the Admin app id, the same
        /// pair OrganizationsController uses.
        /// </summary>
        public OrganizationController(ICommandsWrapperService commandsWrapperService) : base("organizations", AppIds.Admin)
        {
            this.commandsWrapperService = commandsWrapperService;
        }

        /// <summary>
        /// An id of zero or below produces an empty response instead of a page.
        /// </summary>
        public ActionResult Index(int id)
        {
            if (id > 0)
            {
                OrganizationModel model = OrganizationModel.GetOrganization(id);
                // The navigation command set gets state 1 while dRemoved is unset and 2 once it
                // holds a value.
                ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OrganizationIndex, id, !model.dRemoved.HasValue ? 1 : 2);
                ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/organization/detail");

                return View(model);
            }

            return new EmptyResult();
        }

        public ActionResult Detail(int id)
        {
            if (id > 0)
            {
                return PartialView("~/Views/Organization/_Detail.cshtml", OrganizationModel.GetOrganization(id));
            }

            return new EmptyResult();
        }

        /// <summary>
        /// Reuses the Edit view with the model returned for id 0, so create and edit share one
        /// form, and the POST later tells them apart by iAccountId being 0.
        /// </summary>
        public ActionResult Create()
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/organization/create-organization");

            return View("Edit", OrganizationModel.GetOrganization(0));
        }

        public ActionResult Edit(int id)
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/organization/detail/edit");

            return View(OrganizationModel.GetOrganization(id));
        }

        /// <summary>
        /// Each check adds a ModelState error and sets error. Nothing is saved unless all checks
        /// pass, and on failure the form is shown again with the entered values instead of
        /// redirecting.
        /// </summary>
        [HttpPost]
        public ActionResult Edit(OrganizationModel model, bool isPopup)
        {
            // Starts from the model binding result, so binding errors also block saving.
            bool error = !ModelState.IsValid;

            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);

            CustomColumns customCols = model.CustomCols;
            model.CustomCols.ValidateValues(ControllerContext.HttpContext, nameof(model.CustomCols));

            if (string.IsNullOrWhiteSpace(model.sAccount))
            {
                error = true;
                ModelState.AddModelError(nameof(model.sAccount), Resources.Localization.FillInThisField);
            }

            // The address id is copied only when an address was posted and not marked for
            // deletion; otherwise AddressId keeps its bound value.
            if (model.Address != null && !model.DeleteAddress)
            {
                model.AddressId = model.Address.id;
            }
            if (model.Address2 != null && !model.DeleteAddress2)
            {
                model.Address2Id = model.Address2.id;
            }

            if (!string.IsNullOrEmpty(model.CustomCols.InvalidFormat))
            {
                // InvalidFormat is read as ';'-separated pairs, and only the even-indexed entry of
                // each pair is used as a field name. For example, "A;x;B;y" flags A and B, and an
                // unpaired trailing entry is ignored.
                string[] invalids = model.CustomCols.InvalidFormat.Split(';');
                for (int i = 0; i < invalids.Length - 1; i = i + 2)
                {
                    string field = invalids[i];
                    // A name ending in "_Suggest" loses its last eight characters, so
                    // "Town_Suggest" becomes "Town" and the error attaches to the base field.
                    if (invalids[i].Contains("_Suggest"))
                    {
                        field = invalids[i].Substring(0, invalids[i].Length - 8);
                    }
                    ModelState.AddModelError(field, Resources.Localization.InvalidValue);
                }

                error = true;
                // Besides the per-field messages, a form-wide message is added under the empty
                // key.
                ModelState.AddModelError("", Resources.Localization.InvalidFormat);
            }

            // The current iAccountId is passed along with the name, so the duplicate check runs
            // for both new and existing records.
            if (OrganizationModel.NameAlreadyTaken(model.iAccountId, model.sAccount))
            {
                error = true;
                ModelState.AddModelError(nameof(model.sAccount), Resources.Localization.OrganizationNameAlreadyTaken);
            }

            // Each length check applies only to non-empty values, and the phone, e-mail and id
            // pairs each share one maximum.
            if (!string.IsNullOrEmpty(model.sAccount) && model.sAccount.Length > model.MaxAccountLength)
            {
                error = true;
                ModelState.AddModelError(nameof(model.sAccount), string.Format(Resources.Localization.MaxStringLength, model.MaxAccountLength));
            }
            if (!string.IsNullOrEmpty(model.Web) && model.Web.Length > model.MaxWebLength)
            {
                error = true;
                ModelState.AddModelError(nameof(model.Web), string.Format(Resources.Localization.MaxStringLength, model.MaxWebLength));
            }
            if (!string.IsNullOrEmpty(model.Phone) && model.Phone.Length > model.MaxPhoneLength)
            {
                error = true;
                ModelState.AddModelError(nameof(model.Phone), string.Format(Resources.Localization.MaxStringLength, model.MaxPhoneLength));
            }
            if (!string.IsNullOrEmpty(model.Phone2) && model.Phone2.Length > model.MaxPhoneLength)
            {
                error = true;
                ModelState.AddModelError(nameof(model.Phone2), string.Format(Resources.Localization.MaxStringLength, model.MaxPhoneLength));
            }
            if (!string.IsNullOrEmpty(model.Fax) && model.Fax.Length > model.MaxFaxLength)
            {
                error = true;
                ModelState.AddModelError(nameof(model.Fax), string.Format(Resources.Localization.MaxStringLength, model.MaxFaxLength));
            }
            if (!string.IsNullOrEmpty(model.Email) && model.Email.Length > model.MaxEmailLength)
            {
                error = true;
                ModelState.AddModelError(nameof(model.Email), string.Format(Resources.Localization.MaxStringLength, model.MaxEmailLength));
            }
            if (!string.IsNullOrEmpty(model.Email2) && model.Email2.Length > model.MaxEmailLength)
            {
                error = true;
                ModelState.AddModelError(nameof(model.Email2), string.Format(Resources.Localization.MaxStringLength, model.MaxEmailLength));
            }
            if (!string.IsNullOrEmpty(model.IdentificationNumber) && model.IdentificationNumber.Length > model.MaxIdLength)
            {
                error = true;
                ModelState.AddModelError(nameof(model.IdentificationNumber), string.Format(Resources.Localization.MaxStringLength, model.MaxIdLength));
            }
            if (!string.IsNullOrEmpty(model.TaxIdentificationNumber) && model.TaxIdentificationNumber.Length > model.MaxIdLength)
            {
                error = true;
                ModelState.AddModelError(nameof(model.TaxIdentificationNumber), string.Format(Resources.Localization.MaxStringLength, model.MaxIdLength));
            }

            try
            {
                // Custom column values are fetched even when earlier checks failed, so their
                // errors are reported in the same round. CreateOrUpdate runs only when no check
                // has failed.
                model.CustomCols.FetchValues(ControllerContext.HttpContext, nameof(model.CustomCols), ModelState);
                if (!error)
                {
                    OrganizationModel.CreateOrUpdate(model);
                }
            }
            catch (FormatException ex)
            {
                // A message equal to CustomColumns.ModelErrorException only marks the request as
                // failed and adds no new message. Any other FormatException message is shown as a
                // form-wide error.
                if (ex.Message.Equals(CustomColumns.ModelErrorException))
                {
                    customCols = model.CustomCols;
                    error = true;
                }
                else
                {
                    ModelState.AddModelError(string.Empty, ex.Message);
                    error = true;
                }
            }

            if (error)
            {
                ViewBag.NoNav = true;
                // An iAccountId of 0 means the form was creating a new organization, which selects
                // the create help page.
                if (model.iAccountId == 0)
                {
                    ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/organization/create-organization");
                }
                else
                {
                    ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/organization/detail/edit");
                }
                // isPopup is handed back to the redisplayed view.
                ViewBag.isPopup = isPopup;

                return View("~/Views/Organization/Edit.cshtml", model);
            }

            // After a save, popup forms redirect to the PopupEmpty page with the organization id
            // and subject "organization". Normal forms redirect to the organization's Index page.
            if (isPopup)
            {
                return RedirectToAction("Index", "PopupEmpty", new { id = model.iAccountId, subjectid = "organization" });
            }
            return RedirectToAction("Index", "Organization", new { Id = model.iAccountId });
        }

        [HttpPost]
        public ActionResult Delete(string ids)
        {
            // The ids string is passed on unparsed, and the empty result tells the caller only
            // that the call returned.
            OrganizationModel.Delete(ids);
            return new EmptyResult();
        }

        [HttpPost]
        public ActionResult Recover(string ids)
        {
            OrganizationModel.Recover(ids);
            return new EmptyResult();
        }

        public ActionResult Address(string address, int number)
        {
            // The address is deserialized with System.Text.Json defaults, and number is handed to
            // the partial as AddressNumber.
            tAddress tAddress = JsonSerializer.Deserialize<tAddress>(address);
            ViewBag.AddressNumber = number;
            ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/organization/create-organization/address");

            return PartialView("~/Views/Organization/_Address.cshtml", tAddress);
        }
    }
}

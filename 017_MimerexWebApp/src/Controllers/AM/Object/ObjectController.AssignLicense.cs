/*
 * Handles the pop-up for covering software installations on one or more asset objects with
 * licenses, or marking them as shared or trial. Two GET-style actions choose between a per-product
 * form and a product-less form, depending on whether product IDs are given. Each form posts back
 * to its own handler. Each handler loops over every object ID and calls License or Installation
 * for each choice. It then either redisplays the form with validation errors or redirects to the
 * software tab, or to an empty pop-up page when the form was opened as a pop-up.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.AspNetCore.Mvc;

using Mimerex.API;
using Mimerex.API.AM;
using Mimerex.API.AM.Exceptions;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.EmbeddedAI;
using Mimerex.API.Utils;
using Mimerex.Context.Controllers;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.AM;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.ImportExport;
using Mimerex.WebApp.Infrastructure.Service;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.AM.Object;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Common.Ldap;
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.ViewModels;
using Mimerex.WebApp.Models.Database;

using AssetItemSubitemType = Mimerex.API.Common.Enums.AssetItemSubitemType;
using ChangeType = Mimerex.API.Common.Enums.ChangeType;
using ObjectEntityType = Mimerex.API.Common.Enums.ObjectEntityType;
using Mimerex.Context;
using Mimerex.API.Context.Rpc.EmbeddedAI.AM.Enums;
using Mimerex.WebApp.ViewModels.EmbeddedAI.Outsourcing.AM;
using Mimerex.WebApp.ViewModels.Outsourcing;
using Newtonsoft.Json;
using Mimerex.WebApp.ViewModels.ITSM;
using Microsoft.AspNetCore.Http;
using Mimerex.WebApp.ViewModels.EmbeddedAI.Outsourcing.AM.Object;
using Mimerex.WebApp.ViewModels.EmbeddedAI;
using Mimerex.Context.Controllers.Access.AM;
using Mimerex.WebApp.ViewModels.Reports;
using System.ComponentModel.DataAnnotations;
using Mimerex.WebApp.ViewModels.Lookup;
using Mimerex.WebApp.Models.Report;
using Mimerex.WebApp.Service.Description;
using Mimerex.WebApp.Models.Report.Options;
using Microsoft.Extensions.Localization;
using Mimerex.WebApp.ViewModels.AM;
using Mimerex.WebApp.ViewModels.AM.Accounting;
using Mimerex.Context.Controllers.Access;
using Mimerex.WebApp.ViewModels.AM.Software.Option;
using Mimerex.WebApp.Helpers.Reservations;
using Mimerex.WebApp.Service.AM.Reservations;
using Mimerex.WebApp.ViewModels.AM.Reservations;
using Mimerex.API.Utils.Extensions;
using Mimerex.WebApp.ViewModels.Common.Commands;
using Mimerex.AI.Chatbot;
using Mimerex.AI.Chatbot.SemanticKernelIntegration.Helpers;

namespace Mimerex.WebApp.Controllers.AM.Object
{
    public partial class ObjectController : Infrastructure.Controller
    {
        /// <summary>
        /// Opens the license form for a comma-style list of object IDs. Non-empty productIds
        /// selects the per-product form. Null or empty productIds selects the form where licenses
        /// are picked without a product.
        /// </summary>
        [HttpPost]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "AssetAdministrator,CanModifyLicenses", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult AssignLicense(string objectIds, string productIds = null)
        {
            // Both views are shown as pop-ups with only a submit/OK command and no navigation. The
            // same four ViewBag values are set again whenever a POST handler redisplays a form.
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/software/assign-license");
            ViewBag.isPopup = true;
            ViewBag.NoNav = true;

            if (!String.IsNullOrEmpty(productIds))
            {
                AssignLicenseSoftwareTabViewModel model = new AssignLicenseSoftwareTabViewModel(softwareLicenseService,
                    objectsService, objectIds, productIds);
                return View("~/Views/AM/Object/AssignLicense.cshtml", model);

            }
            else
            {
                AssignLicenseWithoutProductViewModel model = new AssignLicenseWithoutProductViewModel(objectsService, objectIds);
                return View("~/Views/AM/Object/AssignLicenseWithoutProduct.cshtml", model);
            }
        }

        /// <summary>
        /// Single-object variant that can also preset how the product is covered. It has no
        /// HttpPost attribute, so routing can pick it for requests that carry an integer objectId.
        /// </summary>
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "AssetAdministrator,CanModifyLicenses", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult AssignLicense(int objectId, string productIds, CoverInstallationMode mode = CoverInstallationMode.Assign)
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/software/assign-license");
            ViewBag.isPopup = true;
            ViewBag.NoNav = true;

            if (!String.IsNullOrEmpty(productIds))
            {
                AssignLicenseSoftwareTabViewModel model = new AssignLicenseSoftwareTabViewModel(softwareLicenseService,
                    objectsService, objectId.ToString(), productIds);
                // The mode from the request is applied only to the first cover entry built by the
                // view model.
                model.CoverProduct.First().Mode = mode;
                return View("~/Views/AM/Object/AssignLicense.cshtml", model);
            }
            else
            {
                AssignLicenseWithoutProductViewModel model = new AssignLicenseWithoutProductViewModel(objectsService, objectId.ToString());
                return View("~/Views/AM/Object/AssignLicenseWithoutProduct.cshtml", model);
            }
        }

        /// <summary>
        /// Applies the per-product form to every object in ObjectIds. Field errors are reported
        /// only when exactly one object and one product were submitted. In every other case, an
        /// entry with missing input is skipped silently.
        /// </summary>
        [HttpPost]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "AssetAdministrator,CanModifyLicenses", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult AssignLicensePost(AssignLicenseSoftwareTabViewModel viewModel)
        {
            // The product choices arrive as a JSON string in ProductsValue. This replaces whatever
            // model binding put into CoverProduct.
            viewModel.CoverProduct = JsonConvert.DeserializeObject<List<CoverInstallationByLicenseViewModel>>(viewModel.ProductsValue);
            List<int> objectIdList = viewModel.ObjectIds.ToIntList();

            foreach (var coverProduct in viewModel.CoverProduct)
            {
                // An optional validity date string is parsed with DateTime.Parse. It is wrapped in
                // CustomDateTimeModel, whose Value is later passed when marking a trial.
                if (!String.IsNullOrEmpty(coverProduct.SpecialProductValidUntilString))
                    coverProduct.SpecialProductValidUntil = new CustomDateTimeModel(DateTime.Parse(coverProduct.SpecialProductValidUntilString), true, true);

                foreach (int objectId in objectIdList)
                {
                    // Mode decides what happens to this product on each object: Assign a license,
                    // Share a license held by another object, or mark the installation as Trial.
                    // Any other mode value does nothing.
                    if (coverProduct.Mode == CoverInstallationMode.Assign)
                    {
                        // Neither a specific license item nor a license was picked. For example,
                        // with objectIds "5" and one product, the picker field gets a
                        // required-field error. With objectIds "5,6", the pair is just skipped.
                        if (!coverProduct.AssignLicenseId.HasValue && !coverProduct.AssignLicenseItemId.HasValue)
                        {
                            if (objectIdList.Count == 1 && viewModel.CoverProduct.Count == 1)
                                ModelState.AddModelError("coverage_PickerLicenseId", Localization.FillInThisField);
                            continue;
                        }

                        // An existing license item is reused when one was picked. Otherwise a new
                        // history item is built for the chosen license with a count of one and
                        // AutoAssigned false.
                        var item = (coverProduct.AssignLicenseItemId.HasValue) ? License.GetItemById(coverProduct.AssignLicenseItemId.Value)
                            : new tblLicHistItem() { lintLicHistId = coverProduct.AssignLicenseId.Value, AutoAssigned = false, LicensesCount = 1 };
                        // The same item instance is retargeted to each object before Assign is
                        // called for it.
                        item.NodeId = objectId;

                        try
                        {
                            License.Assign(item);
                        }
                        catch (LicenseRelationConditionViolatedException ex)
                        {
                            // A license relation rule violation is shown only in the
                            // single-object, single-product case. The message is set both on the
                            // picker field and on the first product's LicenseTypeError. Any other
                            // exception is caught without recording an error, so processing
                            // continues.
                            if (objectIdList.Count == 1 && viewModel.CoverProduct.Count == 1)
                            {
                                ModelState.AddModelError("coverage_PickerLicenseId", ex.Message);
                                viewModel.CoverProduct.First().LicenseTypeError = ex.Message;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else if (coverProduct.Mode == CoverInstallationMode.Share)
                    {
                        // Sharing needs the ID of the object whose license is shared. If it is
                        // missing, the pair is skipped, and the error is shown only in the
                        // single-object, single-product case.
                        if (!coverProduct.ShareLicenseObjectId.HasValue)
                        {
                            if (objectIdList.Count == 1 && viewModel.CoverProduct.Count == 1)
                                ModelState.AddModelError("coverage_ShareLicenseObjectId", Localization.FillInThisField);
                            continue;
                        }

                        License.Share(coverProduct.ProductId.Value, objectId, coverProduct.ShareLicenseObjectId.Value, coverProduct.ShareLicenseNote);
                    }
                    else if (coverProduct.Mode == CoverInstallationMode.Trial)
                    {
                        // A trial installation keeps the note and the optional valid-until date. A
                        // null date is passed when none was given.
                        Installation.MarkAsSpecial(coverProduct.ProductId.Value, objectId, coverProduct.SpecialProductNote, coverProduct.SpecialProductValidUntil?.Value);
                    }

                }

                // This check runs after each product's loop over all objects. Products after the
                // first failing one are not processed before the form is redisplayed.
                if (!ModelState.IsValid)
                {
                    ViewBag.isPopup = viewModel.IsPopup;
                    ViewBag.NoNav = true;
                    ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
                    ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/software/assign-license");

                    return View("~/Views/AM/Object/AssignLicense.cshtml", viewModel);
                }
            }

            // A pop-up submission ends on an empty pop-up page with act and isCoverageAdding
            // values. Otherwise the first object's software tab is opened.
            if (viewModel.IsPopup)
            {
                return RedirectToAction("Index", "PopupEmpty", new { act = "objectSoftware", isCoverageAdding = true });
            }

            return RedirectToAction("Index", "Object", new { id = objectIdList.First(), tab = "software" });
        }

        /// <summary>
        /// Assigns license items and licenses, chosen without a product, to every object in
        /// ObjectIds. Relation rule errors are reported only for a single object.
        /// </summary>
        [HttpPost]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "AssetAdministrator,CanModifyLicenses", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult AssignLicenseWithoutProductPost(AssignLicenseWithoutProductViewModel viewModel)
        {
            List<int> objectIdList = viewModel.ObjectIds.ToIntList();

            foreach (var objectId in objectIdList)
            {
                // The item ID list is re-read for each object. Empty input yields no items.
                List<int> assignLicenseItemIds = new List<int>();

                if (!string.IsNullOrEmpty(viewModel.AssignLicenseItemIds))
                {
                    assignLicenseItemIds = viewModel.AssignLicenseItemIds.ToIntList();
                }

                foreach (var licenseItemId in assignLicenseItemIds)
                {
                    // licItem always has a value here, because it comes from a non-nullable int.
                    int? licItem = licenseItemId;
                    tblLicHistItem item = null;

                    if (licItem.HasValue)
                    {
                        // The stored item is loaded anew for each object and pointed at that
                        // object before it is assigned.
                        item = License.GetItemById(licItem.Value);
                        item.NodeId = objectId;

                        try
                        {
                            License.Assign(item);
                        }
                        catch (LicenseRelationConditionViolatedException ex)
                        {
                            if (objectIdList.Count == 1)
                            {
                                ModelState.AddModelError("LicenseId", ex.Message);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                // Licenses picked without a specific item each get a new history item with a count
                // of one, as in the per-product form.
                var assignLicenseIds = new List<int>();

                if (!string.IsNullOrEmpty(viewModel.AssignLicenseIds))
                {
                    assignLicenseIds = viewModel.AssignLicenseIds.ToIntList();
                }

                foreach (var licenseId in assignLicenseIds)
                {
                    int? licItem = licenseId;
                    tblLicHistItem item = null;

                    if (licItem.HasValue)
                    {
                        item = new tblLicHistItem() { lintLicHistId = licItem.Value, AutoAssigned = false, LicensesCount = 1 };
                        item.NodeId = objectId;

                        try
                        {
                            License.Assign(item);
                        }
                        catch (LicenseRelationConditionViolatedException ex)
                        {
                            // A relation rule violation is put on the LicenseId field only when a
                            // single object was submitted. Other exceptions are caught without an
                            // error.
                            if (objectIdList.Count == 1)
                            {
                                ModelState.AddModelError("LicenseId", ex.Message);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                // The check runs after each object's item and license loops. Later objects are not
                // processed once an error is recorded.
                if (!ModelState.IsValid)
                {
                    ViewBag.isPopup = viewModel.IsPopup;
                    ViewBag.NoNav = true;
                    ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
                    ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/software/assign-license");
                    return View("~/Views/AM/Object/AssignLicenseWithoutProduct.cshtml", viewModel);
                }
            }

            if (viewModel.IsPopup)
                return RedirectToAction("Index", "PopupEmpty", new { act = "objectSoftware", isCoverageAdding = true });

            // The redirect goes to the first object in the submitted list.
            return RedirectToAction("Index", "Object", new { id = objectIdList.First(), tab = "software" });
        }
    }
}

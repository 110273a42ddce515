/*
 * Serves the pages and AJAX endpoints for a software product: editing its properties, building its
 * detail page (commands, header, tab content, tab counts), autocomplete suggestions for products
 * and property values, and managing its recognition rules, package components, deletion,
 * replacement and status. Nearly every action first checks the current user's license rights and
 * throws a Forbidden CustomHttpException or returns 403 when they are missing. Form posts collect
 * errors in ModelState, persist through the product service or the static API.AM.Product layer,
 * and redirect or return JSON; on errors they re-render the form and rebuild ViewBag help and
 * navigation. Multi-selections arrive as comma-separated id strings parsed with ToIntList.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.AM.Licenses;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.ViewModels.AM;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using AMExceptions = Mimerex.API.AM.Exceptions;
using WebAppModels = Mimerex.WebApp.Models.AM.Product;

namespace Mimerex.WebApp.Controllers.AM
{
    public class ProductController : Infrastructure.Controller
    {
        /// <summary>
        /// Handles product and rule persistence, suggestion queries and counts; many other
        /// operations call API.AM.Product directly instead.
        /// </summary>
        private readonly IProductService productService;
        /// <summary>
        /// Builds the command bars passed to views through ViewBag.Navigation and to the shared
        /// _Commands partial.
        /// </summary>
        private readonly ICommandsWrapperService commandsWrapperService;

        public ProductController(IProductService productService, ICommandsWrapperService commandsWrapperService)
            : base("Products", AppIds.AM)
        {
            this.commandsWrapperService = commandsWrapperService;
            this.productService = productService;
        }

        /// <summary>
        /// With an id, an existing product is loaded and the edit help page is linked; without one,
        /// a blank model is shown with AddToSoftwareLibrary preset to true. The rights check runs
        /// before any data is read.
        /// </summary>
        public ActionResult Edit(int? id)
        {
            if (!PersonPrincipal.CurrentPerson.UserCanModifyAnyLicenses())
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.CannotBeEdited));
            }

            var model = new ProductEditViewModel();

            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);

            if (id != null)
            {
                ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/software/software-licenses/software-license/edit");
                // LoadData returns the populated model, so the result must be assigned back rather
                // than relying on the instance it was called on.
                model = model.LoadData(id.Value);
            }
            else
            {
                ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/software/software-licenses/new-license");
                model.AddToSoftwareLibrary = true;
            }

            return View("~/Views/AM/Product/Edit.cshtml", model);
        }

        /// <summary>
        /// Validation runs in full before saving, so every field error is reported together. The
        /// form is re-rendered on any error, including a duplicate-product rejection from the
        /// service.
        /// </summary>
        [HttpPost]
        public ActionResult Edit(ProductEditViewModel model)
        {
            if (!PersonPrincipal.CurrentPerson.UserCanModifyAnyLicenses())
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.CannotBeEdited));
            }

            // The model's CustomCols is set back to this reference when FetchValues signals a
            // model error and again before the form is re-rendered.
            var oldCustomCols = model.CustomCols;

            // The else-if gives Name at most one error: an empty name reports only FillInThisField
            // and is never length-checked.
            if (string.IsNullOrEmpty(model.Name))
            {
                this.ModelState.AddModelError("Name", Localization.FillInThisField);
            }
            else if (model.Name?.Length > 255)
            {
                // string.Empty fills the label slot of the message, so these messages carry no
                // field name, unlike the rule form, which passes localized labels.
                this.ModelState.AddModelError("Name", string.Format(Localization.StringMaxLength, string.Empty, 255));
            }

            // The optional fields use ?. so a null value skips the check: null?.Length yields a
            // null int?, and a lifted comparison such as null > 255 evaluates to false.
            if (model.Version?.Length > 255)
            {
                this.ModelState.AddModelError("Version", string.Format(Localization.StringMaxLength, string.Empty, 255));
            }

            if (model.Platform?.Length > 255)
            {
                this.ModelState.AddModelError("Platform", string.Format(Localization.StringMaxLength, string.Empty, 255));
            }

            if (model.Description?.Length > 255)
            {
                this.ModelState.AddModelError("Description", string.Format(Localization.StringMaxLength, string.Empty, 255));
            }

            if (model.Edition?.Length > 255)
            {
                this.ModelState.AddModelError("Edition", string.Format(Localization.StringMaxLength, string.Empty, 255));
            }

            // A price that bound to positive or negative infinity is rejected; a null price is
            // allowed.
            if (model.PricePerUnit != null && double.IsInfinity(model.PricePerUnit.Value))
            {
                this.ModelState.AddModelError("nExpirationHours", Localization.InsertNumberInFormat);
            }

            // The values are checked first, then read from the current HTTP request under the
            // "CustomCols" prefix. FetchValues receives ModelState so it can add its own errors,
            // and it can also throw the two exceptions handled below.
            model.CustomCols.ValidateValues(this.ControllerContext.HttpContext, "CustomCols");
            try
            {
                model.CustomCols.FetchValues(this.ControllerContext.HttpContext, "CustomCols", this.ModelState);
            }
            catch (FormatException ex)
            {
                // A FormatException whose message equals the CustomColumns.ModelErrorException
                // sentinel restores the custom columns without adding a message. Any other
                // FormatException becomes a form-wide error under the empty key.
                if (ex.Message.Equals(CustomColumns.ModelErrorException))
                {
                    model.CustomCols = oldCustomCols;
                }
                else
                {
                    this.ModelState.AddModelError(string.Empty, ex.Message);
                }
            }
            catch (ValidationException ex)
            {
                // ValidationException names the offending field, so its message is attached to
                // that field.
                this.ModelState.AddModelError(ex.Field, ex.Message);
            }

            // The product is saved only when no check above added an error.
            if (this.ModelState.IsValid)
            {
                try
                {
                    // The redirects read model.Id after this call, so for a new product they rely
                    // on CreateOrUpdate having filled the id in.
                    productService.CreateOrUpdate(model);

                    // In a popup, the flow ends at PopupEmpty, which receives the new id plus the
                    // productHelper label and productsuggest value. Otherwise the browser goes to
                    // the product's general tab.
                    if (model.IsPopup)
                    {
                        return RedirectToAction("Index", "PopupEmpty", new { id = model.Id, label = "productHelper", labelValue = "productsuggest" });
                    }

                    return RedirectToAction("Index", "Product", new { id = model.Id, tab = "general" });
                }
                catch (AMExceptions.ProductIsNotUniqueException)
                {
                    this.ModelState.AddModelError("", Localization.ProductWithSamePropertiesAlreadyExists);
                }
            }

            // Re-render path: ViewBag does not survive the post, so the help URL, popup flag and
            // navigation are rebuilt here.
            model.CustomCols = oldCustomCols;

            // The help page is chosen by whether the product already has an id, matching the GET
            // action.
            if (model.Id != null)
            {
                ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/software/software-licenses/software-license/edit");
            }
            else
            {
                ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/software/software-licenses/new-license");
            }

            ViewBag.isPopup = model.IsPopup;
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);

            return View("~/Views/AM/Product/Edit.cshtml", model);
        }

        /// <summary>
        /// Builds the command bar for the detail view of one or several products. Example: id "3,7"
        /// gives productIds [3,7] and no single productId, so certification comes from
        /// IsAnyProductCustom: the selection counts as certified only when none of them is custom.
        /// ShowDelete is the negation, so delete is offered when any selected product is custom.
        /// </summary>
        [HttpGet]
        public ActionResult GetDetailCommands(string id, string tab = "objects")
        {
            // With no selection, an empty CommandsWrapper is rendered so the bar is blank rather
            // than an error.
            if (string.IsNullOrEmpty(id))
            {
                return this.PartialView("~/Views/Shared/Commands/_Commands.cshtml", new CommandsWrapper());
            }

            var productIds = id.ToIntList(',');

            // SelectedId is set only for a single selection; for several ids it stays null and
            // helpers get SelectedCount instead.
            int? productId = productIds.Count == 1 ? productIds[0] : (int?)null;

            var isCertifiedByMIMEREX = productId.HasValue ?
                API.AM.Product.IsCertifiedByMIMEREX(productId.Value) :
                !productService.IsAnyProductCustom(productIds);

            CommandsWrapper result;

            // Any tab other than components and recognitionrules, including unknown ones, falls to
            // the general command set.
            switch (tab)
            {
                case "components":
                    // Only the components helper also receives the certified flag itself; the
                    // other helpers see it only through ShowDelete.
                    var productDetailComponent = new ProductDetailComponentsHelper
                    {
                        SelectedId = productId,
                        CanModify = PersonPrincipal.CurrentPerson.UserCanModifyAnyLicenses(),
                        IsCertifiedByMIMEREX = isCertifiedByMIMEREX,
                        ShowDelete = !isCertifiedByMIMEREX,
                        SelectedCount = productIds.Count,
                        Short = true
                    };
                    result = commandsWrapperService.SetCommands(CommandsForPage.ProductDetailComponents, productDetailComponent);
                    break;
                case "recognitionrules":
                    var productDetailRecognitionRules = new ProductDetailRecognitionRulesHelper
                    {
                        SelectedId = productId,
                        CanModify = PersonPrincipal.CurrentPerson.UserCanModifyAnyLicenses(),
                        ShowDelete = !isCertifiedByMIMEREX,
                        SelectedCount = productIds.Count,
                        Short = true
                    };
                    result = commandsWrapperService.SetCommands(CommandsForPage.ProductDetailRecognitionRules, productDetailRecognitionRules);
                    break;
                case "objects":
                case "general":
                default:
                    var softwareHelper = new SoftwareHelper
                    {
                        SelectedId = productId,
                        CanModify = PersonPrincipal.CurrentPerson.UserCanModifyAnyLicenses(),
                        ShowDelete = !isCertifiedByMIMEREX,
                        SelectedCount = productIds.Count,
                        Short = tab != "general" && tab != "objects"
                    };
                    result = commandsWrapperService.SetCommands(CommandsForPage.ProductDetail, softwareHelper);
                    break;
            }

            return this.PartialView("~/Views/Shared/Commands/_Commands.cshtml", result);
        }


        /// <summary>
        /// Renders one tab's body for the selected products. LoadDetail chooses the tab's detail
        /// model, and the partial view path comes from that model's TabDetail.Path.
        /// </summary>
        [HttpPost]
        public ActionResult GetDetailContent(string ids, string tab = "objects", int? filteredOrganizationId = null, string filteredCostCenter = null, int? objectIdView = null)
        {
            if (API.AM.License.CanUserReadAny() == false)
            {
                // AJAX callers get an inline message so the detail pane shows the denial; full
                // requests get a Forbidden exception naming the ids.
                if (this.IsAjaxRequest)
                {
                    return this.Content("<div class=\"detail-no-content\">" + Localization.AccessDeniedToViewDocument + "</div>");
                }
                else
                {
                    throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDeniedToNode, ids));
                }
            }

            var model = new WebAppModels.ProductDetailContentModel();
            model.LoadDetail(ids, tab, filteredOrganizationId, filteredCostCenter, objectIdView);

            return this.PartialView(model.TabDetail.Path, model.TabDetail);
        }

        /// <summary>
        /// Without read rights only a bare 403 is returned. A product view model is loaded only
        /// when exactly one id is selected; for several ids, LoadHeader receives null.
        /// </summary>
        [HttpPost]
        public ActionResult GetDetailHeader(string ids, string tab = "objects")
        {
            if (API.AM.License.CanUserReadAny() == false)
            {
                return new StatusCodeResult(403);
            }

            var model = new WebAppModels.ProductHeaderDetailModel();
            WebAppModels.ProductModel product = null;

            var productIds = ids.ToIntList(',');
            if (productIds != null && productIds.Count() == 1)
            {
                var productId = productIds.First();
                product = productService.GetViewModelById(productId);
            }

            model.LoadHeader(ids, tab, product);

            return this.PartialView("~/Views/Shared/Detail/_DetailHeader.cshtml", model);
        }

        /// <summary>
        /// Returns a JSON object keyed by tab name. Only "components" is counted: tab null or
        /// "components" yields {"components": n}, and any other tab yields an empty object.
        /// </summary>
        [HttpGet]
        public async Task<ActionResult> GetTabCountsAsync(int id, string tab = null)
        {
            if (API.AM.License.CanUserReadAny() == false)
            {
                return new StatusCodeResult(403);
            }

            var counts = new Dictionary<string, int>();

            if (tab == null || tab == "components")
            {
                counts["components"] = await productService.GetProductPackageComponentsCountAsync(id);
            }

            return this.Json(counts);
        }

        /// <summary>
        /// POST alias for Index; objectIdView is always left null here.
        /// </summary>
        [HttpPost]
        public ActionResult IndexPost(string id, string tab = "objects")
        {
            var result = this.Index(id, tab);
            return result;
        }

        /// <summary>
        /// The model is built before the rights check because the denial message shows the
        /// product's name. A KeyNotFoundException from the constructor sends the user to the
        /// Software list.
        /// </summary>
        public ActionResult Index(string id, string tab = "objects", int? objectIdView = null)
        {
            ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/software/software-licenses/software-license");

            WebAppModels.ProductDetailModel model = null;

            try
            {
                model = new WebAppModels.ProductDetailModel(id, tab, objectIdView);
            }
            catch (KeyNotFoundException)
            {
                return this.RedirectToAction("Index", "Software");
            }

            if (API.AM.License.CanUserReadAny() == false)
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDeniedToNode, model.Name));
            }

            // AJAX requests get only the detail partial to place inside an existing page; other
            // requests get the full page.
            if (this.IsAjaxRequest)
            {
                return PartialView("~/Views/Shared/Detail/_Detail.cshtml", model);
            }
            else
            {
                return View("~/Views/Shared/Detail/Index.cshtml", model);
            }
        }

        /// <summary>
        /// Serves autocomplete in two modes chosen by model.Type: "suggestion" searches by text,
        /// while "value" turns stored ids back into display rows. Any other type gets a 400 naming
        /// the type.
        /// </summary>
        [HttpPost]
        public JsonResult SuggestProduct(SuggestQueryModel model, bool licenses = false, bool onlyCertified = false)
        {
            if (model.Type == "suggestion")
            {
                // A blank query is answered with a single non-selectable placeholder row, except
                // in license mode, where the service is queried even with an empty string.
                if (string.IsNullOrWhiteSpace(model.Query) && licenses == false)
                {
                    return this.Json(new List<WebAppModels.SuggestProductModel>
                    {
                        new WebAppModels.SuggestProductModel
                        {
                            RowType = SuggestionRowType.NoResults,
                            Name = Localization.EnterTextToSearchProducts,
                            Valid = false
                        }
                    });
                }

                IEnumerable<tblProduct> products;
                if (licenses)
                {
                    // The second argument is true for users who are not AM admins, so their
                    // results may be restricted by the service.
                    products = productService.GetProductInLicensesSuggestion(model.Query, !PersonPrincipal.CurrentPerson.IsAMAdmin());
                }
                else
                {
                    // Without license mode, products are searched among installations, optionally
                    // limited to certified ones.
                    products = productService.GetProductInInstallationSuggestion(model.Query, onlyCertified);
                }

                var resultList = new List<WebAppModels.SuggestProductModel>();

                foreach (var product in products)
                {
                    resultList.Add(new WebAppModels.SuggestProductModel()
                    {
                        Id = product.intProductId,
                        Name = product.FullName,
                        Valid = product.bolValid
                    });
                }

                return Json(resultList);
            }
            else if (model.Type == "value")
            {
                // Query holds ids joined by the first character of Delimiter. Example: Query
                // "12;40" with Delimiter ";" looks up products 12 and 40. Ids with no matching
                // product are left out, so the result can be shorter than the input.
                var productIds = model.Query?.Split(model.Delimiter[0]);
                var result = new List<WebAppModels.SuggestProductModel>();

                // With a null Query the split above yields null, but this check keeps the loop
                // from running, so an empty list is returned.
                if (!string.IsNullOrEmpty(model.Query))
                {
                    foreach (var productId in productIds)
                    {
                        var product = API.AM.Product.GetById(int.Parse(productId));

                        if (product != null)
                        {
                            result.Add(new WebAppModels.SuggestProductModel()
                            {
                                Id = product.intProductId,
                                Name = product.FullName,
                                Valid = product.bolValid
                            });
                        }
                    }
                }

                return this.Json(result);
            }

            throw new CustomHttpException(HttpStatusCode.BadRequest, string.Format("Unrecognized request type {0}", model.Type));
        }
        
        /// <summary>
        /// OverrideAuthorization lets the AccessAuthorize attribute below decide access: the listed
        /// roles, combined with the AM module requirement.
        /// </summary>
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "AssetAdministrator,CanReadLicenses", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        [HttpPost]
        public JsonResult SuggestProductProperty(SuggestQueryModel model, PropertyFieldType formFieldType, string productName = null, int? publisherId = null)
        {
            // The product name and publisher id are optional context for the search; the query
            // text comes from the suggest model.
            var suggestResult = productService.SuggestProductProperty(formFieldType, productName, publisherId, model.Query);

            var result = new List<SuggestFormFieldModel>();

            // Max dropdown box height is set for 10 list items, so we can display max 50 results.
            if (suggestResult != null && suggestResult.Any())
            {
                // Items are bound dynamically, so each must expose a Name member at runtime or a
                // RuntimeBinderException is thrown.
                foreach (dynamic item in suggestResult.Take(50))
                {
                    result.Add(new SuggestFormFieldModel(item.Name));
                }
            }

            return Json(result);
        }
        
        #region ProductRule

        /// <summary>
        /// Opens the rule dialog. With fileId a file rule is loaded, with registryId a registry
        /// rule; if both are given, the registry rule wins because it is assigned last.
        /// </summary>
        [HttpGet]
        public ActionResult EditRule(int productId, int? fileId = null, int? registryId = null)
        {
            // Rules of products certified by MIMEREX can never be edited, whatever the user's
            // rights.
            if (API.AM.License.CanUserManageAny() == false || API.AM.Product.IsCertifiedByMIMEREX(productId))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.CannotBeEdited));
            }

            ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/software/software-licenses/software-license/edit-rules");
            var model = new ProductEditRuleViewModel();

            // Edit Rule
            if (fileId != null)
            {
                model = productService.GetProductFileRule((int)fileId);
            }

            if (registryId != null)
            {
                model = productService.GetProductRegistryRule((int)registryId);
            }

            // Set before the check below so a loaded rule is marked as an edit; the add case
            // overwrites the whole model.
            model.IsEdit = true;

            // Add Rule - only if fileId && registryId == null
            if (model.RuleType == null || model.RuleType == "")
            {
                ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/software/software-licenses/software-license/add-rules");
                model = new ProductEditRuleViewModel(productId);
                model.IsEdit = false;
            }

            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);

            return PartialView("~/Views/AM/Product/EditRule.cshtml", model);
        }

        /// <summary>
        /// Repeats the rights and certification guard using the posted ProductId, so a crafted post
        /// cannot modify rules of a certified product.
        /// </summary>
        [HttpPost]
        public ActionResult EditRule(ProductEditRuleViewModel model)
        {
            if (API.AM.License.CanUserManageAny() == false || API.AM.Product.IsCertifiedByMIMEREX(model.ProductId))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.CannotBeEdited));
            }

            // Every rule needs a type; every text field is limited to 255 characters, and its
            // message includes the localized field label.
            if (string.IsNullOrEmpty(model.RuleType))
            {
                this.ModelState.AddModelError("RuleType", string.Format(Localization.FillAtLeastOneField));
            }

            if (model.ProductName?.Length > 255)
            {
                this.ModelState.AddModelError("ProductName", string.Format(Localization.StringMaxLength, Localization.ProductName, 255));
            }

            if (model.Vendor?.Length > 255)
            {
                this.ModelState.AddModelError("Vendor", string.Format(Localization.StringMaxLength, Localization.Vendor, 255));
            }

            if (model.ProductVersion?.Length > 255)
            {
                this.ModelState.AddModelError("ProductVersion", string.Format(Localization.StringMaxLength, Localization.ProductVersion, 255));
            }

            if (model.OriginalFileName?.Length > 255)
            {
                this.ModelState.AddModelError("OriginalFileName", string.Format(Localization.StringMaxLength, Localization.OriginalFileName, 255));
            }

            if (model.FileName?.Length > 255)
            {
                this.ModelState.AddModelError("FileName", string.Format(Localization.StringMaxLength, Localization.FileName, 255));
            }

            if (model.FileExtension?.Length > 255)
            {
                this.ModelState.AddModelError("FileExtension", string.Format(Localization.StringMaxLength, Localization.FileExtension, 255));
            }

            if (model.FileVersion?.Length > 255)
            {
                this.ModelState.AddModelError("FileVersion", string.Format(Localization.StringMaxLength, Localization.FileVersion, 255));
            }

            if (model.FileVersionFrom?.Length > 255)
            {
                this.ModelState.AddModelError("FileVersionFrom", string.Format(Localization.StringMaxLength, Localization.FileVersionFrom, 255));
            }

            if (model.FileVersionTo?.Length > 255)
            {
                this.ModelState.AddModelError("FileVersionTo", string.Format(Localization.StringMaxLength, Localization.FileVersionTo, 255));
            }

            if (model.ProductVersionFrom?.Length > 255)
            {
                this.ModelState.AddModelError("ProductVersionFrom", string.Format(Localization.StringMaxLength, Localization.ProductVersionFrom, 255));
            }

            if (model.ProductVersionTo?.Length > 255)
            {
                this.ModelState.AddModelError("ProductVersionTo", string.Format(Localization.StringMaxLength, Localization.ProductVersionTo, 255));
            }

            if (model.Comments?.Length > 255)
            {
                this.ModelState.AddModelError("Comments", string.Format(Localization.StringMaxLength, Localization.Comments, 255));
            }

            if (model.FileDescription?.Length > 255)
            {
                this.ModelState.AddModelError("FileDescription", string.Format(Localization.StringMaxLength, Localization.FileDescription, 255));
            }

            if (model.Path?.Length > 255)
            {
                this.ModelState.AddModelError("Path", string.Format(Localization.StringMaxLength, Localization.Path, 255));
            }

            // A typed rule must match on at least one of product name, original file name, path,
            // product version or vendor. Example: RuleType set with all five empty adds
            // FillAtLeastOneFromGrid. When RuleType is missing, its own error already applies and
            // this check is skipped.
            if (!string.IsNullOrEmpty(model.RuleType)
                && string.IsNullOrEmpty(model.ProductName)
                && string.IsNullOrEmpty(model.OriginalFileName)
                && string.IsNullOrEmpty(model.Path)
                && string.IsNullOrEmpty(model.ProductVersion)
                && string.IsNullOrEmpty(model.Vendor))
            {
                this.ModelState.AddModelError("", Localization.FillAtLeastOneFromGrid);
            }

            if (!ModelState.IsValid)
            {
                ViewBag.isPopup = model.IsPopup;
                ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);

                if (model.IsEdit)
                {
                    ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/software/software-licenses/software-license/edit-rules");
                }
                else
                {
                    ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/software/software-licenses/software-license/add-rules");
                }

                // The error path returns a full View, while the GET action returns a PartialView.
                return View("~/Views/AM/Product/EditRule.cshtml", model);
            }

            // After saving, PopupEmpty closes the dialog with the productHelper label for the
            // product.
            productService.CreateOrUpdateRule(model);

            return RedirectToAction("Index", "PopupEmpty", new { id = model.ProductId, label = "productHelper", labelValue = "productsuggest" });
        }

        /// <summary>
        /// ruleIds is a comma list of prefixed ids such as "F_12,R_3". The prefix "F" selects a
        /// file rule and any other prefix a registry rule. Here that calls
        /// ChangeFileRuleEnabled(12, enable) and then ChangeRegistryRuleEnabled(3, enable). Unlike
        /// EditRule, certified products are not checked here.
        /// </summary>
        [HttpPost]
        public ActionResult ChangeRuleStatus(string ruleIds, int enable)
        {
            if (API.AM.License.CanUserManageAny() == false)
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.CannotBeEdited));
            }

            if (!string.IsNullOrEmpty(ruleIds))
            {
                var ruleIdsArr = ruleIds.Split(',');

                foreach (var id in ruleIdsArr)
                {
                    // Text before the underscore is the rule kind and text after it is the numeric
                    // id.
                    var splitId = id.Split("_");

                    int.TryParse(splitId[1], out var id2);

                    if (splitId[0] == "F")
                    {
                        productService.ChangeFileRuleEnabled(id2, enable);
                    }
                    else
                    {
                        productService.ChangeRegistryRuleEnabled(id2, enable);
                    }
                }
            }

            return Json("");
        }

        /// <summary>
        /// Uses the same "F_"-prefixed id format as ChangeRuleStatus, but ids arrive as a bound
        /// collection rather than a comma string.
        /// </summary>
        [HttpPost]
        public ActionResult RemoveRule(IEnumerable<string> ruleIds)
        {
            if (API.AM.License.CanUserManageAny() == false)
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.CannotBeEdited));
            }

            if (ruleIds.Count() > 0)
            {
                foreach (var id in ruleIds)
                {
                    var splitId = id.Split("_");

                    int.TryParse(splitId[1], out var id2);

                    if (splitId[0] == "F")
                    {
                        productService.DeleteProductFileRule(id2);
                    }
                    else
                    {
                        productService.DeleteProductRegistryRule(id2);
                    }
                }
            }

            return Json("");
        }

        #endregion ProductRule

        #region Product components

        /// <summary>
        /// Detaches each listed component from the package product, passing the current person's id
        /// with every call. Returns 1 as a plain success marker.
        /// </summary>
        [HttpPost]
        public ActionResult RemoveComponent(int productId, IEnumerable<int> componentIds)
        {
            if (API.AM.License.CanUserManageAny() == false)
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.CannotBeEdited));
            }

            foreach (var componentId in componentIds)
            {
                API.AM.Product.RemovePackageComponent(productId, componentId, PersonPrincipal.CurrentPersonId);
            }

            return Json(1);
        }

        [HttpGet]
        public ActionResult AddComponent(int productId)
        {
            if (API.AM.License.CanUserManageAny() == false)
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.CannotBeEdited));
            }

            this.ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/software/product/add-product");
            var model = new ProductAddComponentViewModel(productId);

            return this.PartialView("~/Views/AM/Product/Detail/_AddComponent.cshtml", model);
        }

        /// <summary>
        /// ComponentIds arrives as one comma-separated string; each parsed id is attached to the
        /// product with the current person's id. An empty string adds nothing and still returns 1.
        /// </summary>
        [HttpPost]
        public ActionResult AddComponent(ProductAddComponentViewModel viewModel)
        {
            if (API.AM.License.CanUserManageAny() == false)
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.CannotBeEdited));
            }

            if (!string.IsNullOrEmpty(viewModel.ComponentIds))
            {
                var componentsIds = viewModel.ComponentIds.ToIntList(',');
                foreach (var componentId in componentsIds)
                {
                    API.AM.Product.AddPackageComponent(viewModel.ProductId, componentId, PersonPrincipal.CurrentPersonId);
                }
            }

            return Json(1);
        }

        #endregion Product components

        /// <summary>
        /// Deletes each id independently, so one failure does not stop the rest. An
        /// InvalidOperationException sets the returned flag; an UnauthorizedAccessException skips
        /// that id without setting it. The response is {someProductFailedToDelete: true|false}.
        /// </summary>
        [HttpPost]
        public ActionResult Delete(IEnumerable<int> ids)
        {
            if (!API.AM.License.CanUserManageAny())
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.CannotBeEdited));
            }

            var someProductFailedToDelete = false;

            foreach (var id in ids)
            {
                try
                {
                    API.AM.Product.Delete(id);
                }
                catch (UnauthorizedAccessException)
                {
                }
                catch (InvalidOperationException)
                {
                    someProductFailedToDelete = true;
                }
            }

            return this.Json(new { someProductFailedToDelete });
        }

        #region Replace & Set certified status

        [HttpGet]
        public ActionResult ReplaceProduct(int productId)
        {
            if (!API.AM.License.CanUserManageAny())
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.CannotBeEdited));
            }

            this.ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/software/product/replace");
            var model = new ReplaceProductModel(productId);

            return this.PartialView("~/Views/AM/Product/Detail/_Replace.cshtml", model);
        }

        [HttpPost]
        public ActionResult ReplaceProduct(ReplaceProductModel model)
        {
            if (!API.AM.License.CanUserManageAny())
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.CannotBeEdited));
            }

            // NewProductId 0 is what an unselected field binds to, so the dialog is re-rendered
            // with a required-field error. Otherwise the replacement runs and the new id is
            // returned so the client can move to it.
            if (model.NewProductId == 0)
            {
                this.ModelState.AddModelError("NewProductId", Localization.FillInThisField);
                this.ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/software/product/replace");
                return this.PartialView("~/Views/AM/Product/Detail/_Replace.cshtml", model);
            }
            else
            {
                API.AM.Product.ReplaceWithCertified(model.ProductId, model.NewProductId);
                return Json(new { id = model.NewProductId });
            }
        }

        /// <summary>
        /// Although it is a POST, this only renders the status dialog for the selected products;
        /// ChangeStatusPost applies the change.
        /// </summary>
        [HttpPost]
        public ActionResult ChangeStatus(List<int> productIds)
        {
            if (!API.AM.License.CanUserManageAny())
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.CannotBeEdited));
            }

            this.ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/software/product/status");

            return this.PartialView("~/Views/AM/Product/Detail/_Status.cshtml", new ProductStatusModel(productIds));
        }

        [HttpPost]
        public ActionResult ChangeStatusPost(ProductStatusModel model)
        {
            if (!API.AM.License.CanUserManageAny())
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.CannotBeEdited));
            }

            // The ids come from ProductIdsString and overwrite any bound ProductIds. Every product
            // receives the same status, approved version and retirement value;
            // WillBeRetired?.Value passes null when the field was not sent.
            model.ProductIds = model.ProductIdsString.ToIntList(',');
            if (model.ProductIds.Any())
            {
                foreach (var productId in model.ProductIds)
                {
                    API.AM.Product.ChangeStatus(productId, model.Status, model.ApprovedVersion, model.WillBeRetired?.Value);
                }
            }

            return Json(1);
        }

        #endregion
    }
}

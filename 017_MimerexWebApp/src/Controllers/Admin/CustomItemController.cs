/*
 * Lets administrators create, edit, view and delete custom items (the columns that GetById and
 * Delete act on through CustomItemDetailModel, CustomItemEditModel and tColumn) and manage each
 * item's list of values. Create and the GET Edit render the shared Edit view; the POST Edit
 * validates, saves and redirects to Index or to a popup. The value-list actions work with
 * EditColumnValueModel and tColumnValue and return partial views or empty results for client-side
 * calls. Reordering and re-parenting values in the tree go through the injected
 * IColumnValueService. Every page action fills ViewBag.Navigation and ViewBag.HelpUrl before
 * rendering.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.CustomItems;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Exceptions;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.Common.CustomFields.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Controllers.Admin
{
    [AccessAuthorize(Roles = "Administrator,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
    public class CustomItemController : Infrastructure.Controller
    {
        /// <summary>
        /// Used only by the two async actions that reorder and re-parent list values.
        /// </summary>
        private readonly IColumnValueService columnValueService;
        /// <summary>
        /// Builds the command set stored in ViewBag.Navigation for each rendered page.
        /// </summary>
        private readonly ICommandsWrapperService commandsWrapperService;

        public CustomItemController(IColumnValueService columnValueService, ICommandsWrapperService commandsWrapperService) : base("customItems", AppIds.Admin)
        {
            this.commandsWrapperService = commandsWrapperService;
            this.columnValueService = columnValueService;
        }

        /// <summary>
        /// Renders the full detail page. An id of zero or less returns an empty result rather than
        /// an error.
        /// </summary>
        public ActionResult Index(int id)
        {
            if (id > 0)
            {
                var model = CustomItemDetailModel.GetById(id);
                // Items that are missing or have a Removed value are reported as not found.
                if (model == null || model.Removed.HasValue)
                {
                    throw new EntityNotFoundException(id);
                }

                // Items on these three tables are refused with an ArgumentException.
                if (model.sTable == "tHdTicket" || model.sTable == "tblLicHist" || model.sTable == "tblLicHistItem")
                {
                    throw new ArgumentException();
                }

                // Because && binds tighter than ||, the Multiline check only applies to the two
                // Nvarchar types. A multiline Int item still passes true, while a multiline
                // Nvarchar item passes false.
                ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.CustomItemIndex, id, 
                    (!model.Multiline && (model.ColumnType == tColumn.ColumnTypeValue.Nvarchar || model.ColumnType == tColumn.ColumnTypeValue.NvarcharWithValueList) ||
                    model.ColumnType == tColumn.ColumnTypeValue.Int || model.ColumnType == tColumn.ColumnTypeValue.IntWithValueList)
                    ? true : false);
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/custom-items/detail");

                return View(model);
            }

            return new EmptyResult();
        }

        /// <summary>
        /// Applies the same id and removal checks as Index but returns only the partial view, with
        /// no navigation or help URL.
        /// </summary>
        public ActionResult Detail(int id)
        {
            if (id > 0)
            {
                var model = CustomItemDetailModel.GetById(id);
                if (model == null || model.Removed.HasValue)
                {
                    throw new EntityNotFoundException(id);
                }

                return PartialView(@"~/Views/CustomItem/_Detail.cshtml", model);
            }

            return new EmptyResult();
        }

        /// <summary>
        /// Takes a comma-separated id list such as "3,x,7". Pieces that fail to parse ("x") are
        /// skipped, and the rest are deleted in order. Any exception, including one from a null
        /// itemsId, ends the request with a 403 that carries the exception message. Deletions done
        /// before the failing id are not undone here.
        /// </summary>
        [HttpPost]
        public ActionResult Delete(string itemsId)
        {
            try
            {
                var ids = itemsId.Split(',');

                foreach (var idS in ids)
                {
                    int id;
                    if (Int32.TryParse(idS, out id))
                        tColumn.Delete(id);
                }
                return new EmptyResult();
            }
            catch (Exception ex)
            {
                return StatusCode(403, ex.Message);
            }
        }

        /// <summary>
        /// The table passed in may be null. It is stored on the model before PrepareNewItem runs,
        /// and the result is rendered with the Edit view.
        /// </summary>
        public ActionResult Create(string table = null)
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/custom-items/create-custom-item");
            var model = new CustomItemEditModel();
            model.SelectedTable = table;        
            model.PrepareNewItem();
            return View("Edit", model);
        }

        public ActionResult Edit(int id)
        {
            var model = CustomItemEditModel.GetById(id);
            if (model == null || model.Removed.HasValue)
                throw new EntityNotFoundException(id);

            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/custom-items/detail/edit");
            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(CustomItemEditModel model, bool isPopup)
        {
            // A posted model that already has a Removed value is treated as not found, just as in
            // the GET actions.
            if (model.Removed.HasValue)
                throw new EntityNotFoundException(model.iColumnId);

            // Type is set from DbTypeName before validation so that Validate and CreateOrUpdate
            // see a matching value.
            model.Type = model.DbTypeName;
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.isPopup = isPopup;

            model.Validate(this.ModelState, true);
            if (!ModelState.IsValid)
            {
                ViewBag.NoNav = true;
                // An iColumnId of zero marks a new item, so the create help page is chosen; any
                // other id gets the edit help page.
                if (model.iColumnId == 0)
                    ViewBag.HelpUrl = Help.GetUrl("ui/administration/custom-items/create-custom-item");
                else
                    ViewBag.HelpUrl = Help.GetUrl("ui/administration/custom-items/detail/edit");
                return View(@"~/Views/CustomItem/Edit.cshtml", model);
            }

            try
            {
                // Any exception from the save becomes a model-level error, and the form is shown
                // again with the help URL chosen the same way as above.
                model.CreateOrUpdate(false);
            }
            catch (Exception e)
            {
                ViewBag.NoNav = true;
                if (model.iColumnId == 0)
                    ViewBag.HelpUrl = Help.GetUrl("ui/administration/custom-items/create-custom-item");
                else
                    ViewBag.HelpUrl = Help.GetUrl("ui/administration/custom-items/detail/edit");
                ModelState.AddModelError("", e.Message);
                return View(@"~/Views/CustomItem/Edit.cshtml", model);
            }

            // vytvoreni noveho zaznamu z nabidky - packice zobrazit vyber z hodnot rovnou
            if (isPopup)
                return RedirectToAction("Index", "PopupEmpty", new { id = model.iColumnId, tableName = "customItem", clientMethodName = "customfieldsuggest" });

            // On success without a popup, the browser is redirected to the detail page of the
            // saved item.
            return RedirectToAction("Index", new { id = model.iColumnId });
        }


        /// <summary>
        /// Has its own AccessAuthorize, which adds SectionAdmin to the two roles the class
        /// requires.
        /// </summary>
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "Administrator,SettingsManager,SectionAdmin", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
        public ActionResult ColumnValues(int id, bool refreshOpeningWindow = true)
        {
            // The navigation commands receive a new CustomItemColumnValuesHelper serialized to
            // JSON.
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.CustomItemColumnValues, JsonConvert.SerializeObject(new CustomItemColumnValuesHelper()));
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/custom-items/detail/list-of-values");
            var model = new CustomItemColumnValuesModel(id, refreshOpeningWindow);
            return View(model);
        }

        [OverrideAuthorization]
        [AccessAuthorize(Roles = "Administrator,SettingsManager,SectionAdmin", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
        public ActionResult AddColumnValue(int itemId, int? parentValueId)
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            var model = new EditColumnValueModel();
            model.PrepareNewColumnValue(itemId, parentValueId);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/custom-items/detail/list-of-values/customitems-valuedial");

            return PartialView(@"~/Views/CustomItem/_EditColumnValue.cshtml", model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "Administrator,SettingsManager,SectionAdmin", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
        public ActionResult EditColumnValue(EditColumnValueModel model)
        {
            // A positive iColumnValueId means an existing value, so the edit help page is chosen;
            // otherwise the add help page is used.
            ViewBag.HelpUrl = model.iColumnValueId > 0 ? Help.GetUrl("ui/administration/custom-items/detail/list-of-values/edit-customitems-valuedial") : Help.GetUrl("ui/administration/custom-items/detail/list-of-values/customitems-valuedial");

            // The length check is skipped when the item's DbLength is null or negative or the
            // value is null. With DbLength 50, a 51-character ColumnValueShort adds a field error.
            int? columnLength = tColumn.GetById(model.liColumnId).DbLength;
            if (columnLength != null && columnLength >= 0 && model.ColumnValueShort != null)
            {
                if(model.ColumnValueShort.Length > columnLength)
                    ModelState.AddModelError("ColumnValueShort", String.Format(Resources.Localization.StringMaxLength, Resources.Localization.Value, columnLength));
            }

            if (!ModelState.IsValid)
                return PartialView("~/Views/CustomItem/_EditColumnValue.cshtml", model);

            try
            {
                // Errors from the save come back as a model-level error in the re-rendered
                // partial.
                model.CreateOrUpdate(true);
            }
            catch (Exception e)
            {
                ModelState.AddModelError("", e.Message);
                return PartialView("~/Views/CustomItem/_EditColumnValue.cshtml", model);
            }

            // JSON 1 signals success. Failures return the partial view instead, so the caller can
            // tell the two apart by the response.
            return Json(1);
        }

        [OverrideAuthorization]
        [AccessAuthorize(Roles = "Administrator,SettingsManager,SectionAdmin", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
        public ActionResult EditColumnValue(int selectedValueId)
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            // Loads the existing value for editing and renders the same partial as the add and
            // save actions.
            var model = EditColumnValueModel.GetById(selectedValueId);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/custom-items/detail/list-of-values/edit-customitems-valuedial");
            return PartialView("~/Views/CustomItem/_EditColumnValue.cshtml", model);
        }

        [HttpPost]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "Administrator,SettingsManager,SectionAdmin", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
        public ActionResult DeleteColumnValue(int columnId, int columnValueId)
        {
            // Needs both the item id and the value id and returns an empty result.
            tColumnValue.Delete(columnId, columnValueId);
            return new EmptyResult();
        }

        [HttpPost]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "Administrator,SettingsManager,SectionAdmin", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
        public async Task<ActionResult> SwapColumnValueOrdersAsync(int columnId, string swaps, System.Threading.CancellationToken cancellationToken)
        {
            // swaps is a JSON array of WbTreeModel entries. Deserialization errors are not caught
            // here.
            var swapsTyped = JsonConvert.DeserializeObject<List<WbTreeModel>>(swaps);
            await this.columnValueService.SwapOrdersAsync(columnId, swapsTyped, cancellationToken);
            return new EmptyResult();
        }

        [HttpPost]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "Administrator,SettingsManager,SectionAdmin", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
        public async Task<ActionResult> ChangeColumnValueLevelAsync(int columnId, int nodeId, int? newParentId, System.Threading.CancellationToken cancellationToken)
        {
            // newParentId may be null; it is passed to ChangeLevelAsync unchanged together with
            // the cancellation token.
            await this.columnValueService.ChangeLevelAsync(columnId, nodeId, newParentId, cancellationToken);
            return new EmptyResult();
        }
    }
}

/*
 * Serves the admin pages for property definitions, open only to the roles and module named in the
 * access attribute. Index renders the page with its help link and a navigation command bar.
 * SuggestPropertyKindForTemplates builds a grouped autocomplete list of property categories and
 * property kinds. It filters the kinds against the properties that the given nodes already share.
 * GetCategoryPropertiesAsync returns the properties in one category as JSON.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Nodes;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.ViewModels.Admin;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Controllers.Admin
{
    [AccessAuthorize(Roles = $"{UserRoles.Administrator}, {UserRoles.AssetAdministrator}, {UserRoles.SettingsManager}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
    public class PropertyDefinitionsController : Infrastructure.Controller
    {
        private readonly IIconService iconService;
        private readonly IPropertyDefinitionService propertyDefinitionService;
        private readonly IPropertyService propertyService;
        private readonly ICommandsWrapperService commandsWrapperService;

        public PropertyDefinitionsController(IIconService iconService,
                                             IPropertyDefinitionService propertyDefinitionService,
                                             IPropertyService propertyService,
                                             ICommandsWrapperService commandsWrapperService)
            : base("PropertyDefinitions", AppIds.Admin)
        {
            this.commandsWrapperService = commandsWrapperService;
            this.iconService = iconService;
            this.propertyDefinitionService = propertyDefinitionService;
            this.propertyService = propertyService;
        }

        public ActionResult Index()
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/property-definitions");

            // The page's command set gets its options as a JSON-serialized helper; here the "new"
            // button is switched on.
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.PropertyDefinitionsIndex, JsonConvert.SerializeObject(new PropertyDefinitionsHelper()
            {
                ShowNewButton = true
            }));

            // The view is addressed by full path, so it does not depend on the controller's
            // conventional view folder.
            return View("~/Views/Admin/PropertyDefinitions/Index.cshtml", new PropertyDefinitionsViewModels());
        }

        public async Task<JsonResult> SuggestPropertyKindForTemplates(SuggestClassModel model, IEnumerable<int> propertyIds, string nodeIds)
        {
            // Runs for every request, even when Type is not "suggestion". The Select is deferred,
            // so the id projection is re-enumerated on each later Contains call.
            var excludedPropertyIds = propertyService.GetCommonProperties(nodeIds, model.Query, 0).Cast<dynamic>().Select(i => (int)i.id);

            if (model.Type == "suggestion")
            {
                // A null Query becomes an empty string, and IndexOf of an empty string returns 0,
                // so every category matches.
                var templates = (await propertyDefinitionService.GetPropertyCategoriesAsync())
                    .Where(cat => cat.IndexOf(model.Query ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0)
                    .Select(c => new SuggestPropertyKindTemplateModel { Id = 0, Name = c });


                // The header is hidden when no category matched. Any() re-runs the deferred
                // category filter.
                var categoryTitle = new SuggestPropertyKindTemplateModel
                {
                    Name = Localization.Categories,
                    RowType = SuggestionRowType.GroupName,
                    Visible = templates.Any()
                };

                var availableKinds = propertyDefinitionService.SuggestPropertyKinds(model.Query).Cast<dynamic>();

                // Edit mode keeps only kinds the nodes already share; otherwise those shared kinds
                // are dropped. Example: shared ids {3,5} and kinds 3 and 4 give 4 when adding and
                // 3 when editing.
                var kindItems = availableKinds
                    .Where(p => !model.IsEdit
                        ? !excludedPropertyIds.Contains((int)p.id)
                        : excludedPropertyIds.Contains((int)p.id))
                    .Select(p => new SuggestPropertyKindTemplateModel
                    {
                        Id = p.id,
                        Name = p.Name,
                        DataTypeId = p.KindDataTypeId
                    });

                var suggestionsTitle = new SuggestPropertyKindTemplateModel
                {
                    Name = Localization.Properties,
                    RowType = SuggestionRowType.GroupName,
                    Visible = kindItems.Any()
                };

                // The fixed order is category header, categories, property header, kinds. Both
                // headers are always sent and carry Visible=false when their group is empty.
                var items = new List<SuggestPropertyKindTemplateModel> { categoryTitle };
                items.AddRange(templates);
                items.Add(suggestionsTitle);
                items.AddRange(kindItems);

                return Json(items);
            }

            // Any Type other than "suggestion" gets an empty list.
            return Json(new List<SuggestPropertyKindTemplateModel>());
        }

        public async Task<JsonResult> GetCategoryPropertiesAsync(string categoryName)
        {
            var properties = await propertyDefinitionService.GetPropertyNamesFromCategoryAsync(categoryName);

            // Renames the service fields to the Value, DataId and DatatypeId keys sent in the JSON
            // response.
            return Json(properties.Select(p => new
            {
                Value = p.txtName,
                DataId = p.intKindId,
                DatatypeId = p.KindDataTypeId
            }));
        }
    }
}

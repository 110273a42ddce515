/*
 * Reads and saves object rules, changes their order and enabled state, stores rule logs, and
 * builds nested dropdown menus of template variables for rules. All persistence goes through the
 * injected rule repository; UpdateOrInsert, Disable, Enable and Remove call RecalculateOrder after
 * their change, while MoveUp and MoveDown do not. Variable menus are built from template
 * properties supplied by the property service, keyed with an "Object" prefix for the source side
 * and "To" for the destination side. The module service limits template counts to modules outside
 * autopilot.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Admin.ObjectRules;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using System;
using Mimerex.API.SD.Model;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using static Mimerex.API.Common.Model.Database.MimerexModule;

namespace Mimerex.WebApp.Service.AM
{
    public class ObjectRulesService : IObjectRulesService
    {
        readonly IObjectRuleRepository objectRuleRepository;
        readonly IObjectService objectService;
        readonly IObjectPropertyService objectPropertyService;
        readonly IMimerexModuleService mimerexModuleService;

        public ObjectRulesService(IObjectRuleRepository objectRuleRepository, IObjectService objectService,
            IObjectPropertyService objectPropertyService, IMimerexModuleService mimerexModuleService)
        {
            this.objectRuleRepository = objectRuleRepository;
            this.objectService = objectService;
            this.objectPropertyService = objectPropertyService;
            this.mimerexModuleService = mimerexModuleService;
        }

        /// <summary>
        /// An unknown id yields an empty model with default values rather than null. A rule counts
        /// as certified when it is linked to a module.
        /// </summary>
        public async Task<ObjectRuleModel> GetObjectRule(int id)
        {
            var model = new ObjectRuleModel();
            var dbObjectRule = await objectRuleRepository.Get(id);
            if (dbObjectRule != null)
            {
                model.Id = dbObjectRule.id;
                model.Name = dbObjectRule.Name;
                model.Description = dbObjectRule.Description;
                model.IsEnabled = dbObjectRule.IsEnabled;
                model.IsCertified = dbObjectRule.MimerexModuleId != null;
                model.Source = (await objectRuleRepository.GetSource(dbObjectRule.id)).ToList();
                model.Destination = await objectRuleRepository.GetDestination(dbObjectRule.id);
                model.Condition = dbObjectRule.Condition;
                model.ObjectsToMove = (await objectRuleRepository.GetObjectsToMove(dbObjectRule.id)).ToList();
                model.AnySource = await objectRuleRepository.IsAnySoure(dbObjectRule.id);
                model.MoveAnyObject = await objectRuleRepository.MoveAnyObject(dbObjectRule.id);
            }

            return model;
        }

        /// <summary>
        /// For an existing rule linked to a module, the method returns 0 without updating anything
        /// or committing. For other existing rules, the stored Order is kept over the incoming one
        /// and old mappings are removed. New rules are always inserted disabled. Either way every
        /// passed mapping is re-inserted with the rule's id, and RecalculateOrder runs only after
        /// the transaction has been committed and its scope disposed.
        /// </summary>
        public async Task<int> UpdateOrInsert(ObjectRule dbModel, List<ObjectRuleMapping> mappings)
        {
            using (var scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();
                if (dbModel.id > 0)
                {
                    var dbRule = await objectRuleRepository.Get(dbModel.id);
                    if (dbRule.MimerexModuleId != null)
                        return 0;

                    dbModel.Order = dbRule.Order;
                    await objectRuleRepository.Update(dbModel);
                    await objectRuleRepository.RemoveFromMappingById(dbModel.id);
                }
                else
                {
                    dbModel.IsEnabled = false;
                    dbModel.id = await objectRuleRepository.Insert(dbModel);
                }

                foreach (var item in mappings)
                {
                    item.ObjectRuleId = dbModel.id;
                    await objectRuleRepository.InsertIntoMapping(item);
                }

                scope.CommitTransaction();
            }

            await objectRuleRepository.RecalculateOrder();
            return dbModel.id;
        }

        public async Task<int> GetCountForTemplateAsync(int objectId, CancellationToken cancellationToken)
        {
            // Non-positive ids return 0 without querying the repository.
            if (objectId <= 0)
                return 0;

            var activeModules = mimerexModuleService.GetModulesOutsideAutopilot();
            var result = await objectRuleRepository.GetCountForTemplateAsync(objectId, activeModules, cancellationToken);
            return result;
        }

        /// <summary>
        /// Returns two top-level entries, "Object" and then "To", each holding object type, path
        /// and a properties submenu. Source properties come from typesIds. Destination properties
        /// are resolved only when destinationTypeId or destinationObjectId is positive:
        /// destinationType 0 uses destinationTypeId, 1 uses the class of the destination object,
        /// and any other value leaves the type id at 0. For example, destinationType 1 with
        /// destinationObjectId 42 reads the properties of object 42's class.
        /// </summary>
        public List<NestedDropdownListItem> GetVariables(List<int> typesIds, int destinationType, int destinationObjectId = 0, int destinationTypeId = 0)
        {
            // Both property submenus start with an empty item; the destination submenu keeps only
            // that item when no destination is given.
            var variables = new List<NestedDropdownListItem>
            {
                new NestedDropdownListItem()
            };
            variables.AddRange(GetNameTemplateSpecificVariables(typesIds, false));

            var sourceCategory = new List<NestedDropdownListItem>
            {
                new NestedDropdownListItem
                {
                    Text = Localization.Object,
                    NestedList = new List<NestedDropdownListItem>
                        {
                            new NestedDropdownListItem("Object.ObjectType".Wrap(), Localization.ObjectType),
                            new NestedDropdownListItem("Object.ObjectsPath".Wrap(), Localization.Path),
                            new NestedDropdownListItem
                            {
                                Text = Localization.Properties,
                                NestedList = variables,
                            },
                        }
                }
            };

            var destinationVariables = new List<NestedDropdownListItem>();
            destinationVariables.Add(new NestedDropdownListItem());
            if (destinationTypeId > 0 || destinationObjectId > 0)
            {
                int objectTypeId = 0;
                if (destinationType == 0)
                    objectTypeId = destinationTypeId;
                if (destinationType == 1)
                    objectTypeId = objectService.GetByIdOrNotExists(destinationObjectId).lintClassId;
                destinationVariables = GetNameTemplateSpecificVariables(objectTypeId, true);
            }

            var destinationCategory = new List<NestedDropdownListItem>
            {
                new NestedDropdownListItem
                {
                    Text = Localization.To,
                    NestedList = new List<NestedDropdownListItem>
                        {
                            new NestedDropdownListItem("To.ObjectType".Wrap(), Localization.ObjectType),
                            new NestedDropdownListItem("To.ObjectsPath".Wrap(), Localization.Path),
                            new NestedDropdownListItem
                            {
                                Text = Localization.Properties,
                                NestedList = destinationVariables,
                            },
                        }
                }
            };

            // The destination category is added to the source list so that both categories return
            // in one list.
            sourceCategory.Add(destinationCategory[0]);

            return sourceCategory;
        }

        public List<NestedDropdownListItem> GetNameTemplateAllVariables(bool isDestination)
        {
            var properties = objectPropertyService.GetAllTemplateProperties();
            return GetNameTemplateVariables(isDestination, properties);
        }

        private List<NestedDropdownListItem> GetNameTemplateSpecificVariables(int typeId, bool isDestination)
        {
            var properties = objectPropertyService.GetTemplateProperties(typeId);
            return GetNameTemplateVariables(isDestination, properties);
        }

        public List<NestedDropdownListItem> GetNameTemplateSpecificVariables(IEnumerable<int> typeIds, bool isDestination)
        {
            var properties = objectPropertyService.GetTemplateProperties(typeIds);
            return GetNameTemplateVariables(isDestination, properties);
        }

        /// <summary>
        /// Each property becomes a value "{source}.NodeCust.{ColumnName}", passed through Wrap and
        /// labelled with its name. For example, ColumnName "Cost" with isDestination true gives
        /// "To.NodeCust.Cost" before wrapping. The list is sorted by label.
        /// </summary>
        private List<NestedDropdownListItem> GetNameTemplateVariables(bool isDestination, IEnumerable<tblKind> properties)
        {
            var result = new List<NestedDropdownListItem>();

            var source = "Object";

            if (isDestination)
                source = "To";

            foreach (var property in properties)
                result.Add(new NestedDropdownListItem($"{source}.NodeCust.{property.ColumnName}".Wrap(), property.txtName));

            return result.OrderBy(x => x.Text).ToList();
        }

        /// <summary>
        /// Only the repository moves the rule; no order recalculation follows, unlike Enable,
        /// Disable and Remove.
        /// </summary>
        public async Task MoveUp(int id)
        {
            await objectRuleRepository.MoveUp(id);
        }

        public async Task MoveDown(int id)
        {
            await objectRuleRepository.MoveDown(id);
        }

        public async Task Disable(int id)
        {
            await objectRuleRepository.Disable(id);
            await objectRuleRepository.RecalculateOrder();
        }

        public async Task Enable(int id)
        {
            await objectRuleRepository.Enable(id);
            await objectRuleRepository.RecalculateOrder();
        }

        public async Task Remove(int id)
        {
            await objectRuleRepository.Remove(id);
            await objectRuleRepository.RecalculateOrder();
        }

        public async Task InsertLog(ObjectRuleLog log)
        {
            await objectRuleRepository.InsertLog(log);
        }

        public async Task<ObjectRuleLog> GetLog(int id)
        {
            var result = await objectRuleRepository.GetLog(id);
            return result;
        }
    }
}

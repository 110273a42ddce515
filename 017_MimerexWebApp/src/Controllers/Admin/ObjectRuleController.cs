/*
 * Serves the admin pages for object rules. It shows a rule's detail and renders the edit form,
 * then checks the posted form and turns it into one ObjectRule plus a list of ObjectRuleMapping
 * rows that the rules service saves in one call. After a save the rule is read back, checked by
 * the internal rules API, read again, and disabled if an error was stored on it. Reordering,
 * enabling, disabling and removal each write an audit record with the current person and rule id
 * before calling the service. Enable asks IsValid about each rule, and Remove stops at the first
 * certified rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Mimerex.API;
using Mimerex.API.Common;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Mappers.AM;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.ViewModels.Admin;
using Mimerex.API.Common.Model.Database;
using System.Threading;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Models.Admin.ObjectRules;

namespace Mimerex.WebApp.Controllers.Admin
{
    /// <summary>
    /// Actions that carry their own AccessAuthorize name the AMandAutopilot module combination in
    /// place of the ObjectRulesModules combination given here.
    /// </summary>
    [AccessAuthorize(Roles = "Administrator, AssetAdministrator, SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.ObjectRulesModules)]
    public class ObjectRuleController : Infrastructure.Controller
    {
        private readonly IObjectRulesService objectRuleService;
        private readonly IObjectService objectService;
        private readonly ICommandsWrapperService commandsWrapperService;

        public ObjectRuleController(IObjectRulesService objectRuleService, IObjectService objectService, ICommandsWrapperService commandsWrapperService)
            : base("ObjectRules", Models.AppIds.Admin)
        {
            this.commandsWrapperService = commandsWrapperService;
            this.objectRuleService = objectRuleService;
            this.objectService = objectService;
        }

        /// <summary>
        /// Index and Detail build the same detail view model from the same service call and differ
        /// only in the partial view they render; a missing id reaches the service as 0.
        /// </summary>
        public async Task<ActionResult> Index(int id = 0)
        {
            var rule = await objectRuleService.GetObjectRule(id);

            return PartialView("~/Views/Admin/ObjectRule/Index.cshtml", rule.ToObjectRuleDetailViewModel());
        }

        public async Task<ActionResult> Detail(int id)
        {
            var rule = await objectRuleService.GetObjectRule(id);

            return PartialView("~/Views/Admin/ObjectRule/_Detail.cshtml", rule.ToObjectRuleDetailViewModel());
        }

        [AccessAuthorize(Roles = "Administrator, AssetAdministrator, SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandAutopilot)]
        public async Task<ActionResult> Edit(int? id)
        {
            var model = new ObjectRuleEditViewModel();

            ViewBag.HelpUrl = WebApp.Infrastructure.Help.GetUrl("ui/administration/asset-management/object-rules/new-rule");

            if (id.HasValue && id > 0)
            {
                var rule = await objectRuleService.GetObjectRule(id.Value);
                if (rule.IsCertified)
                    return NoContent();

                model = rule.ToObjectRuleEditViewModelFull();
                ViewBag.HelpUrl = WebApp.Infrastructure.Help.GetUrl("ui/administration/asset-management/object-rules/object-rule/edit");
            }
           
            var sourceTypeIds = new List<int>();
            // A destination type id of 0 is cleared to null so the form shows no type chosen;
            // GetValueOrDefault below turns it back into 0 for the variable lookup.
            if (model.DestinationTypeId.HasValue && model.DestinationTypeId.Value == 0) model.DestinationTypeId = null;

            // Source type ids feed the variable lookup only when the objects to move are chosen by
            // type; otherwise the list stays empty.
            if (model.ObjectsToMoveType == ObjectRuleType.Type)
            {
                foreach (var item in model.ObjectsToMoveInitial)
                    sourceTypeIds.Add(item.Id.GetValueOrDefault());
            }

            // Loads the variables the form offers for the SQL condition, based on the chosen
            // source types and the destination kind, object and type.
            model.SqlConditionVariables = objectRuleService.GetVariables(sourceTypeIds, (int)model.DestinationType, model.DestinationObjectId.GetValueOrDefault(), model.DestinationTypeId.GetValueOrDefault());

            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);

            return View("~/Views/Admin/ObjectRule/Edit.cshtml", model);
        }

        [HttpPost]
        [AccessAuthorize(Roles = "Administrator, AssetAdministrator, SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandAutopilot)]
        public async Task<ActionResult> Edit(ObjectRuleEditViewModel model, CancellationToken cancellationToken = default)
        {
            // The linked token is cancelled when either the caller's token or the client's request
            // is aborted; it is used only by the internal API calls made after the save.
            var cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);
            if (string.IsNullOrEmpty(model.Condition))
            {
                ModelState.AddModelError("Condition", Localization.FillInThisField);
            }

            if (string.IsNullOrEmpty(model.Name))
            {
                ModelState.AddModelError("Name", Localization.FillInThisField);
            }
            else if (model.Name.Length > 1024)
            {
                // A name longer than 1024 characters is rejected; 1024 itself is allowed.
                ModelState.AddModelError("Name", string.Format(Localization.StringMaxLength, string.Empty, 1024));
            }

            if (model.ObjectsToMoveType == ObjectRuleType.Type && string.IsNullOrEmpty(model.ObjectsToMove))
            {
                ModelState.AddModelError("ObjectsToMove", Localization.FillInThisField);
            }

            if (model.SourceType == ObjectRuleType.Type && string.IsNullOrEmpty(model.SourceForType))
            {
                ModelState.AddModelError("SourceForType", Localization.FillInThisField);
            }

            if (model.SourceType == ObjectRuleType.Object && string.IsNullOrEmpty(model.SourceForObject))
            {
                ModelState.AddModelError("SourceForObject", Localization.FillInThisField);
            }

            if (model.DestinationType == ObjectRuleType.Object && !model.DestinationObjectId.HasValue)
            {
                ModelState.AddModelError("DestinationObjectId", Localization.FillInThisField);
            }

            if (model.DestinationType == ObjectRuleType.Object && !model.DestinationObjectId.HasValue)
            {
                ModelState.AddModelError("DestinationTypeId", Localization.FillInThisField);
            }

            if (model.DestinationType == ObjectRuleType.Type && !model.DestinationTypeId.HasValue)
            {
                ModelState.AddModelError("DestinationTypeId", Localization.FillInThisField);
            }

            // On any error the form is shown again, so the condition variables must be rebuilt
            // from the posted comma-separated ObjectsToMove ids, since the initial list used by
            // the GET action is not available here.
            if (!ModelState.IsValid)
            {
                var sourceTypeIds = new List<int>();
                if (model.ObjectsToMoveType == ObjectRuleType.Type && !string.IsNullOrEmpty(model.ObjectsToMove))
                {
                    sourceTypeIds = model.ObjectsToMove.ToIntList(',');
                }

                model.SqlConditionVariables = objectRuleService.GetVariables(sourceTypeIds, (int)model.DestinationType, model.DestinationObjectId.GetValueOrDefault(), model.DestinationTypeId.GetValueOrDefault());
                ViewBag.HelpUrl = WebApp.Infrastructure.Help.GetUrl("ui/administration/asset-management/object-rules/new-rule");
                if (model.Id.HasValue && model.Id > 0)
                    ViewBag.HelpUrl = WebApp.Infrastructure.Help.GetUrl("ui/administration/asset-management/object-rules/object-rule/edit");

                ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
                return View("~/Views/Admin/ObjectRule/Edit.cshtml", model);
            }

            // For an object destination, the object's class id is looked up and stored as
            // ToObjectTypeId; for example, object 42 of class 5 gives ToObjectTypeId 5 and
            // ToObjectId 42. For a type destination the chosen type id is used and ToObjectId is
            // null.
            int destinationClassId = 0;
            if (model.DestinationType == ObjectRuleType.Object)
            {
                destinationClassId = objectService.GetByIdOrNotExists(model.DestinationObjectId.Value).lintClassId;
            }

            // id is 0 for a new rule; the same value later picks the insert or update audit
            // message.
            var dbModel = new ObjectRule()
            {
                id = model.Id.GetValueOrDefault(),
                Name = model.Name,
                Description = model.Description,
                Condition = model.Condition,
                ToObjectTypeId = destinationClassId != 0 ? destinationClassId : model.DestinationTypeId,
                ToObjectId = model.DestinationType == ObjectRuleType.Object ? model.DestinationObjectId : null,
                IsEnabled = model.IsEnabled
            };

            List<ObjectRuleMapping> mappings = new List<ObjectRuleMapping>();

            // When both the source and the objects to move are "All", a single mapping row marks
            // both flags and no other row is needed from that case.
            if (model.SourceType == ObjectRuleType.All && model.ObjectsToMoveType == ObjectRuleType.All)
            {
                var mapping = new ObjectRuleMapping()
                {
                    ObjectRuleId = dbModel.id,
                    FromAllObjects = true,
                    ObjectsOfAllTypes = true
                };

                mappings.Add(mapping);
            }

            // The list holds type ids or object ids depending on SourceType, and stays empty when
            // the source is All, so the loop below adds nothing in that case.
            var toListTypeId = new List<int>();
            if (model.SourceType == ObjectRuleType.Type)
                toListTypeId = model.SourceForType.ToIntList(',');
            else if (model.SourceType == ObjectRuleType.Object)
                toListTypeId = model.SourceForObject.ToIntList(',');

            // ObjectsToMove is parsed whatever ObjectsToMoveType is; each entry becomes a mapping
            // of its own below.
            var toListObject = model.ObjectsToMove.ToIntList(',');

            // Adds one mapping per source entry. For object sources the object's class is looked
            // up: object 10 of class 4 gives FromObjectId 10 and FromObjectTypeId 4. For type
            // sources FromObjectTypeId is the type id and FromObjectId is null.
            foreach (var type in toListTypeId)
            {
                var classIdType = 0;
                if (model.SourceType == ObjectRuleType.Object)
                {
                    classIdType = objectService.GetByIdOrNotExists(type).lintClassId;
                }

                var mapping = new ObjectRuleMapping()
                {
                    ObjectRuleId = dbModel.id,
                    FromObjectId = model.SourceType == ObjectRuleType.Object ? type : default(int?),
                    FromObjectTypeId = classIdType != 0 ? classIdType : type,
                    FromAllObjects = false,
                    ObjectsOfAllTypes = model.ObjectsToMoveType == ObjectRuleType.All
                };

                mappings.Add(mapping);
            }


            // Adds one mapping per objects-to-move entry, with no source set on it.
            // ObjectsOfTypeId is filled only when moving by type; for example, source All with
            // types "2,3" gives two rows with FromAllObjects true and ObjectsOfTypeId 2 and 3.
            foreach (var to in toListObject)
            {
                var mapping = new ObjectRuleMapping()
                {
                    ObjectRuleId = dbModel.id,
                    ObjectsOfTypeId = model.ObjectsToMoveType == ObjectRuleType.Type ? to : default(int?),
                    FromAllObjects = model.SourceType == ObjectRuleType.All,
                    ObjectsOfAllTypes = false
                };

                mappings.Add(mapping);
            }
            // A returned id of 0 is treated as a failed save and answered with 204 NoContent, with
            // no audit record and no validation.
            int ruleId = await objectRuleService.UpdateOrInsert(dbModel, mappings);
            if (ruleId == 0)
                return NoContent();

            var infoList = new List<KeyValuePair<string, string>>();
            infoList.Add(new KeyValuePair<string, string>("Person Id", PersonPrincipal.CurrentPersonId.ToString()));
            infoList.Add(new KeyValuePair<string, string>("Person", PersonPrincipal.CurrentPerson.sPerson));
            infoList.Add(new KeyValuePair<string, string>("RuleId", ruleId.ToString()));

            // dbModel.id is the posted id, so a value above 0 logs an update and 0 logs an insert,
            // while the record itself carries the id the service returned.
            AuditLog.LogAuditRecord(dbModel.id > 0 ? AuditLog.MessageType.UpdateObjectRule : AuditLog.MessageType.InsertObjectRule, infoList);

            // The saved rule and its mappings are read back by the returned id, which is needed
            // for new rules whose posted id was 0.
            var ruleDb = await API.Internal.ObjectRules.GetAsync(ruleId, cancellationSource.Token);
            var mapDb = await API.Internal.ObjectRules.GetMappingAsync(ruleId, cancellationSource.Token);
            await API.Internal.ObjectRules.ValidateRuleAsync(ruleDb, mapDb, cancellationSource.Token);
            // The rule is read again after validation so that the Error checked next reflects the
            // validation run and not the state before it.
            ruleDb = await API.Internal.ObjectRules.GetAsync(ruleId, cancellationSource.Token);
            if(!string.IsNullOrEmpty(ruleDb.Error))
            {
                // Disable's redirect result is discarded here; it also writes its own
                // DisableObjectRules audit record for this rule.
                await Disable(new List<int> { ruleId });
            }

            // Passes the posted Id, which is null for a new rule, to the empty popup page.
            return RedirectToAction("Index", "PopupEmpty", new { model.Id });
        }


        [AccessAuthorize(Roles = "Administrator, AssetAdministrator, SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandAutopilot)]
        public async Task<ActionResult> MoveUp(int id)
        {
            var infoList = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Person Id", PersonPrincipal.CurrentPersonId.ToString()),
                new KeyValuePair<string, string>("Person", PersonPrincipal.CurrentPerson.sPerson),
                new KeyValuePair<string, string>("RuleId", id.ToString())
            };

            AuditLog.LogAuditRecord(AuditLog.MessageType.UpdateObjectRule, infoList);

            await objectRuleService.MoveUp(id);

            return RedirectToAction("Index", "ObjectRules");
        }

        [AccessAuthorize(Roles = "Administrator, AssetAdministrator, SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandAutopilot)]
        public async Task<ActionResult> MoveDown(int id)
        {
            var infoList = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Person Id", PersonPrincipal.CurrentPersonId.ToString()),
                new KeyValuePair<string, string>("Person", PersonPrincipal.CurrentPerson.sPerson),
                new KeyValuePair<string, string>("RuleId", id.ToString())
            };

            AuditLog.LogAuditRecord(AuditLog.MessageType.UpdateObjectRule, infoList);

            await objectRuleService.MoveDown(id);

            return RedirectToAction("Index", "ObjectRules");
        }

        /// <summary>
        /// Disables the ids one at a time with no validity check, logging an audit record for each
        /// before its service call; an empty list only redirects.
        /// </summary>
        public async Task<ActionResult> Disable(List<int> ids)
        {
            foreach (int id in ids)
            {
                var infoList = new List<KeyValuePair<string, string>>();
                infoList.Add(new KeyValuePair<string, string>("Person Id", PersonPrincipal.CurrentPersonId.ToString()));
                infoList.Add(new KeyValuePair<string, string>("Person", PersonPrincipal.CurrentPerson.sPerson));
                infoList.Add(new KeyValuePair<string, string>("RuleId", id.ToString()));

                AuditLog.LogAuditRecord(AuditLog.MessageType.DisableObjectRules, infoList);

                await objectRuleService.Disable(id);
            }

            return RedirectToAction("Index", "ObjectRules");
        }

        /// <summary>
        /// Each id is checked alone through IsValid, so invalid rules are skipped without any
        /// message while the valid ones in the same list are enabled and logged.
        /// </summary>
        public async Task<ActionResult> Enable(List<int> ids)
        {
            foreach (int id in ids)
            {
                if (await IsValid(new[] { id }))
                {
                    var infoList = new List<KeyValuePair<string, string>>();
                    infoList.Add(new KeyValuePair<string, string>("Person Id", PersonPrincipal.CurrentPersonId.ToString()));
                    infoList.Add(new KeyValuePair<string, string>("Person", PersonPrincipal.CurrentPerson.sPerson));
                    infoList.Add(new KeyValuePair<string, string>("RuleId", id.ToString()));
                    AuditLog.LogAuditRecord(AuditLog.MessageType.EnableObjectRules, infoList);

                    await objectRuleService.Enable(id);
                }
            }

            return RedirectToAction("Index", "ObjectRules");
        }


        /// <summary>
        /// Only sets the help link and renders the log page with an empty view model.
        /// </summary>
        public ActionResult OpenLogs()
        {
            ViewBag.HelpUrl = WebApp.Infrastructure.Help.GetUrl("ui/administration/asset-management/object-rules/object-rule/log");
            var model = new ObjectRulesLogViewModel();

            return View("~/Views/Admin/ObjectRules/Log.cshtml", model);
        }


        [AccessAuthorize(Roles = "Administrator, AssetAdministrator, SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandAutopilot)]
        public async Task<ActionResult> Remove(string ids)
        {
            // The loop returns 204 at the first certified rule; rules earlier in the list are
            // already removed and stay removed. For example, "5,6,7" with 6 certified removes only
            // 5.
            var idsList = ids.ToIntList(',');

            foreach (var id in idsList)
            {
                var model = await objectRuleService.GetObjectRule(id);
                if (model.IsCertified)
                    return NoContent();

                var infoList = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("Person Id", PersonPrincipal.CurrentPersonId.ToString()),
                    new KeyValuePair<string, string>("Person", PersonPrincipal.CurrentPerson.sPerson),
                    new KeyValuePair<string, string>("RuleId", id.ToString())
                };

                AuditLog.LogAuditRecord(AuditLog.MessageType.RemoveObjectRule, infoList);

                await objectRuleService.Remove(id);
            }

            return RedirectToAction("Index", "ObjectRules");
        }

        /// <summary>
        /// A rule fails if its destination is a type with id 0, or if it is not set to any source
        /// and has a null or empty source list. It stops at the first failure, and an empty
        /// sequence returns true.
        /// </summary>
        public async Task<bool> IsValid(IEnumerable<int> ids)
        {
            foreach (var item in ids)
            {
                var model = await objectRuleService.GetObjectRule(item);

                if ((model.Destination.IsType && (model.Destination.Id == 0)) || (!model.AnySource && ((model.Source == null) || model.Source.Count == 0)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// OverrideAuthorization lets this action use its own role list, which also admits
        /// AssetManager.
        /// </summary>
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "Administrator, AssetAdministrator, SettingsManager, AssetManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.ObjectRulesModules)]
        public bool IsObjectUsedInRule(IEnumerable<int> ids)
        {
            // The ids are joined into one comma-separated string for the API call, so [1, 2]
            // becomes "1,2"; the boolean is returned to the caller as is.
            var idsString = string.Join(",", ids);
            return Mimerex.API.AM.Object.IsObjectUsedInRule(idsString);
        }
    }
}

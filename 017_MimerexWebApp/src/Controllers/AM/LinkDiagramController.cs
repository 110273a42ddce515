/*
 * Serves the asset module's object link diagram. It renders the diagram for one object as a
 * partial view, or as JSON for AJAX calls, and handles the dialogs that create, edit, remove, copy
 * or move relations between objects. Edit and Copy each pair a GET action that builds the dialog
 * model with a POST action that applies the change and returns JSON describing it. Custom column
 * values of relations are kept in the "NodeRelationCust" table and handled through CustomColumns.
 * After a change that touches risk-management data, risk-management relations are refreshed once.
 */
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.ViewModels;
using Mimerex.WebApp.ViewModels.AM;
using Mimerex.WebApp.ViewModels.AM.Object.Suggest;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Controllers.AM
{
   /// <summary>
   /// The class-level roles include the reader role, so reading actions are open to readers. Every
   /// write action overrides this with a narrower role list. SuggestObjectsForRelationAsync and
   /// RefreshHealth declare no override, so they keep these class-level roles.
   /// </summary>
   [AccessAuthorize(Roles = "AssetAdministrator,AssetRelationsManager,AssetRelationsReader",
      RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandConfigurationManagement)]
   public class LinkDiagramController : Infrastructure.Controller
   {
      private readonly IObjectService _objectService;
      private readonly IObjectsService _objectsService;
      private readonly IObjectHealthService _objectHealthService;
      private readonly ICurrentPersonService _currentPersonService;
      private readonly ICommandsWrapperService _commandsWrapperService;

      public LinkDiagramController(
         IObjectService objectService,
         IObjectsService objectsService,
         IObjectHealthService objectHealthService,
         ICurrentPersonService currentPersonService,
         ICommandsWrapperService commandsWrapperService) : base("objects", AppIds.AM)
      {
         _objectService = objectService;
         _objectsService = objectsService;
         _objectHealthService = objectHealthService;
         _currentPersonService = currentPersonService;
         _commandsWrapperService = commandsWrapperService;
      }

      /// <summary>
      /// Builds the diagram model from the object's health data plus the view options passed in the
      /// query string. AJAX callers get only the diagram JSON, or an error flag. Other callers get
      /// the full partial view with navigation commands and a help link.
      /// </summary>
      public async System.Threading.Tasks.Task<ActionResult> IndexAsync(int id,
         ObjectLinkDiagramModel.MapViewType viewType = ObjectLinkDiagramModel.MapViewType.General,
         string showRelationTypeIds = null,
         string diagramObjectIds = null,
         int? expandedObjectId = null,
         int? collapsedObjectId = null,
         System.Threading.CancellationToken cancellationToken = default)
      {
         // A default model is created first so that a failed health query still leaves something
         // to render or flag.
         var model = new ObjectLinkDiagramModel();
         try
         {
            var health = await _objectHealthService.GetObjectHealthAsync(id, _currentPersonService.GetCurrentPersonId(), cancellationToken);
            model = new ObjectLinkDiagramModel(id, viewType, health, showRelationTypeIds, diagramObjectIds, expandedObjectId, collapsedObjectId);
         }
         catch (SqlException exception)
         {
            // SqlClient reports a command timeout as error number -2. Only that case sets Error,
            // which the AJAX branch turns into an { error = true } response.
            if (exception.Number == -2)
               model.Error = true;
         }

         if (IsAjaxRequest)
         {
            if (!model.Error)
               return Json(model.JsonDiagram);
            return Json(new { error = true });
         }

         ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.LinkDiagramIndex);
         ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/objects/object/links-diagram");
         return PartialView("~/Views/AM/LinkDiagram/Index.cshtml", model);
      }

      [OverrideAuthorization]
      [AccessAuthorize(Roles = "AssetAdministrator,AssetRelationsManager",
         RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandConfigurationManagement)]
      public ActionResult Edit(int? id, int? relationId, bool showAllTypes = false) {
         // With relationId given, the dialog edits that existing relation; relationId takes
         // precedence over id. With only id, the dialog prepares a new relation from that source
         // object. With neither, the empty model is rendered.
         var model = new EditRelationViewModel();
         var editRelationModel = new EditRelationModel();

         if (relationId.HasValue) {
            model = editRelationModel.GetRelationViewModel(relationId.Value);
            model.CustomCols = new CustomColumns(false, "NodeRelationCust");
            model.CustomCols.ObjectRelationTypeId = model.RelationTypeId;
            model.CustomCols.Id = relationId.Value;

         } else if (id.HasValue) {
            model.SourceObject = editRelationModel.GetObjectSuggestValue(id.Value);
            // Pre-selects the relation type this person last used, taken from their
            // "LastRelationTypeUsed" profile value. If there is no stored value, type 1 is used;
            // for example, a stored 4 gives RelationTypeId 4.
            var relationType = API.Common.Model.Database.ProfileValue.Get(PersonPrincipal.CurrentPersonId, "LastRelationTypeUsed", false)?.IntValue;
            model.RelationTypeId = relationType != null ? (int)relationType : 1;
            model.CustomCols = new CustomColumns(true, "NodeRelationCust");
            model.CustomCols.ObjectRelationTypeId = model.RelationTypeId;
         }
         model.ShowAllTypes = showAllTypes;

         ViewBag.HelpUrl = Infrastructure.Help.GetUrl("modules/mimerex-configuration-management/object-links");
         return PartialView("~/Views/AM/LinkDiagram/_Edit.cshtml", model);
      }

      [HttpPost]
      [OverrideAuthorization]
      [AccessAuthorize(Roles = "AssetAdministrator,AssetRelationsManager",
         RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandConfigurationManagement)]
      public ActionResult Edit(EditRelationViewModel viewModel)
      {
         // TargetObjects is a comma-separated id list, for example "12,15" becomes [12, 15]. It is
         // parsed before the try block so the FormatException handler can restore the picker from
         // it.
         var objectRelationService = new ObjectRelationService();
         var targetObjects = viewModel.TargetObjects.ToIntList(',');

         try
         {
            // Custom column values are read fresh from the posted form under the "CustomCols"
            // prefix. That prefix matches the one RenderCustomFields sets. Values is cleared first
            // so that FetchValues refills it.
            if (viewModel.CustomCols != null)
            {
               if (viewModel.RelationId.HasValue)
                  viewModel.CustomCols.Id = viewModel.RelationId.Value;
               viewModel.CustomCols.New = viewModel.RelationId == null;
               viewModel.CustomCols.Values = null;
               viewModel.CustomCols.FetchValues(this.ControllerContext.HttpContext, "CustomCols", this.ModelState);
            }
         }
         catch (FormatException)
         {
            // Badly formatted custom values send the dialog back. The selected targets are turned
            // back into suggest entries so the object picker keeps its selection.
            var editRelationModel = new EditRelationModel();
            viewModel.TargetObjectsInitial.AddRange(targetObjects.Select(editRelationModel.GetObjectSuggestValue));
            ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/objects/object/link");
            return PartialView("~/Views/AM/LinkDiagram/_Edit.cshtml", viewModel);
         }

         // A posted RelationId means this is an edit. The type change, the custom value save and
         // the risk-management refresh all run in one connection-scope transaction, and the commit
         // is reached only if no step throws.
         if (viewModel.RelationId != null)
         {
            try
            {
               using (var scope = ConnectionScope.Get())
               {
                  scope.BeginTransaction();

                  var relationId = viewModel.RelationId.Value;
                  var relation = objectRelationService.GetById(relationId);
                  // ObjectRelation.Edit is called only when the type actually changed. Its
                  // returned id replaces relationId, so custom values and the returned diagram
                  // link use that id. The response's relationId field still carries the posted id.
                  if (relation.NodeRelationTypeId != viewModel.RelationTypeId)
                  {
                     relationId = API.AM.ObjectRelation.Edit(viewModel.RelationId.Value, viewModel.RelationTypeId, PersonPrincipal.CurrentPersonId);
                  }

                  if (viewModel.CustomCols != null)
                  {
                     viewModel.CustomCols.Id = relationId;
                     viewModel.CustomCols.UpdateValues();
                     if (API.AM.ObjectRiskManagement.IsRiskManagementRelatedDataUpdated(PersonPrincipal.CurrentPersonId, relationId))
                     {
                        API.AM.ObjectRiskManagement.UpdateRiskManagementRelations(PersonPrincipal.CurrentPersonId);
                     }
                  }

                  scope.CommitTransaction();
                  return this.Json(new { action = "edit", changedRel = objectRelationService.GetDiagramLinkById(relationId), relationId = viewModel.RelationId.Value });
               }
            }
            catch (API.AM.Exceptions.ObjectRelationConditionViolatedException error)
            {
               // A rule violation, such as a type not allowed between these objects, is shown on
               // the type field and the dialog is rendered again.
               this.ModelState.AddModelError("RelationTypeId", error.Message);
               ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/objects/object/attachments/add-link");
               return PartialView("~/Views/AM/LinkDiagram/_Edit.cshtml", viewModel);
            }
         }

         // This point is reached only for new relations. A type id of 0 means no type was chosen.
         // A single target equal to the source is rejected here so the user sees a field error
         // rather than a create failure.
         var isValid = this.ModelState.IsValid;
         if (viewModel.RelationTypeId == 0)
         {
            isValid = false;
            this.ModelState.AddModelError("RelationTypeId", Resources.Localization.FillInThisField);
         }

         if (string.IsNullOrEmpty(viewModel.TargetObjects))
         {
            isValid = false;
            this.ModelState.AddModelError("TargetObjects", Resources.Localization.FillInThisField);
         }

         if (targetObjects.Count == 1 && targetObjects.First() == viewModel.SourceObject.Id)
         {
            isValid = false;
            this.ModelState.AddModelError("TargetObjects", Resources.Localization.BeginAndEndObjectCannotBeTheSame);
         }

         if (!isValid)
         {
            ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/objects/object/attachments/add-link");
            return PartialView("~/Views/AM/LinkDiagram/_Edit.cshtml", viewModel);
         }

         // Each target gets its own relation. In a multi-target request, a failing target is
         // reported in errorObjs while the other targets are still created. createdRelObjs
         // collects the begin and end node ids of each created relation, so two created relations
         // add four strings.
         var createdRelObjs = new List<string>();
         string error2 = null;
         string errorObjs = null;
         var refreshRiskManagementNodes = false;
         foreach (var objId in targetObjects)
         {
            // In a list with several targets, the source itself is skipped and reported. The
            // single-target case was already rejected above.
            if (objId == viewModel.SourceObject.Id)
               errorObjs += GetErrorObjectHtml(objId);
            else
            {
               try
               {
                  var relationId = objectRelationService.CreateRelationWithCustomCols(viewModel, objId);
                  // The flag is OR-ed across all targets so that UpdateRiskManagementRelations
                  // runs at most once, after the loop.
                  refreshRiskManagementNodes |= API.AM.ObjectRiskManagement.IsRiskManagementRelatedDataUpdated(PersonPrincipal.CurrentPersonId, relationId);
                  var rel = objectRelationService.GetById(relationId);
                  createdRelObjs.Add(rel.BeginNodeId.ToString());
                  createdRelObjs.Add(rel.EndNodeId.ToString());
               }
               catch (API.AM.Exceptions.ObjectRelationConditionViolatedException error)
               {
                  // If the relation already exists, the submitted custom values are written onto
                  // the existing relation, found through DuplicateRelationId, before the error is
                  // reported.
                  if (error is API.AM.Exceptions.ObjectRelationAlreadyExistsException && viewModel.CustomCols != null)
                  {
                     viewModel.CustomCols.Id = ((API.AM.Exceptions.ObjectRelationAlreadyExistsException)error).DuplicateRelationId;
                     viewModel.CustomCols.UpdateValues();
                  }
                  // With a single target, any violation brings the dialog back with the message on
                  // the type field. With several targets, the object is only added to the error
                  // list.
                  if (targetObjects.Count == 1)
                  {
                     this.ModelState.AddModelError("RelationTypeId", error.Message);
                     var editRelationModel = new EditRelationModel();
                     viewModel.TargetObjectsInitial.Add(editRelationModel.GetObjectSuggestValue(targetObjects.First()));
                     ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/objects/object/attachments/add-link");
                     return PartialView("~/Views/AM/LinkDiagram/_Edit.cshtml", viewModel);
                  }
                  else
                     errorObjs += GetErrorObjectHtml(objId);
               }
            }
         }

         if (refreshRiskManagementNodes)
         {
            API.AM.ObjectRiskManagement.UpdateRiskManagementRelations(PersonPrincipal.CurrentPersonId);
         }

         // errorObjs is a run of HTML fragments, one per failed object, inserted into the
         // localized "not created" message. The JSON then carries both the created ids and this
         // message.
         if (!string.IsNullOrEmpty(errorObjs))
            error2 = string.Format(Resources.Localization.ObjectRelationsWereNotCreated, errorObjs);

         return Json(new { action = "create", createdRelObjs, error = error2 });
      }

      /// <summary>
      /// Builds the HTML block shown for one object that could not be linked: its class icon, with
      /// the class name as tooltip, and its name. The icon URL, class name and object name are
      /// HTML-encoded. The icon URL carries the icon cache version so browsers fetch new icons
      /// after a change.
      /// </summary>
      private string GetErrorObjectHtml(int objectId)
      {
         var objItem = _objectService.GetByIdOrNotExists(objectId);

         return "<div class='link-diagram__edit__object__wrapper'>\r\n" +
                "                                                <img class='link-diagram__edit__object__icon' src='" + System.Net.WebUtility.HtmlEncode(Url.DefaultAction("Icon", "Object", new { id = objItem.lintIconId,  ver = CacheParams.ObjectIcons.Value })) + "' title='" + System.Net.WebUtility.HtmlEncode(objItem.LocalizedClassName) + "'>\r\n" +
                "                                                <div>" + System.Net.WebUtility.HtmlEncode(objItem.txtName) + "</div>\r\n" +
                "                                            </div>";
      }

      /// <summary>
      /// Renders the custom field editors for a relation type. A null id means a new relation,
      /// stored as Id 0 with New set. The "CustomCols" field prefix makes the fields post back into
      /// EditRelationViewModel.CustomCols. If the type has no custom columns, an empty result is
      /// returned so the dialog shows nothing.
      /// </summary>
      [OverrideAuthorization]
      [AccessAuthorize(Roles = "AssetAdministrator,AssetRelationsManager",
         RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandConfigurationManagement)]
      public ActionResult RenderCustomFields(int? id, int typeId)
      {
         var customColumns = new CustomColumns();
         customColumns.ObjectRelationTypeId = typeId;
         customColumns.New = id == null;
         customColumns.Id = id ?? 0;
         customColumns.Table = "NodeRelationCust";
         ViewData.TemplateInfo.HtmlFieldPrefix = "CustomCols";

         if (!customColumns.GetValues().Any())
            return new EmptyResult();
         return PartialView("~/Views/Shared/EditorTemplates/CustomColumns.cshtml", customColumns);
      }

      [HttpPost]
      [OverrideAuthorization]
      [AccessAuthorize(Roles = "AssetAdministrator,AssetRelationsManager",
         RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandConfigurationManagement)]
      public ActionResult Remove(int id)
      {
         // The risk-management check is made with the id of the relation just removed. Json(1) is
         // returned on completion.
         API.AM.ObjectRelation.Remove(id, PersonPrincipal.CurrentPersonId);
         if (API.AM.ObjectRiskManagement.IsRiskManagementRelatedDataUpdated(PersonPrincipal.CurrentPersonId, id))
         {
            API.AM.ObjectRiskManagement.UpdateRiskManagementRelations(PersonPrincipal.CurrentPersonId);
         }
         return Json(1);
      }

      [OverrideAuthorization]
      [AccessAuthorize(Roles = "AssetAdministrator,AssetRelationsManager",
         RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandConfigurationManagement)]
      public ActionResult Copy(int? id, int? relationId, bool showAllTypes = false, bool moveFromOrigin = false) {
         // Prepares the copy or move dialog. moveFromOrigin selects whether relations are moved
         // off the source object rather than copied, and the flag is carried through to the POST.
         var model = new CopyRelationsViewModel();
         var relationModel = new EditRelationModel();

         if (id.HasValue)
            model.SourceObject = relationModel.GetObjectSuggestValue(id.Value);

         model.MoveFromOrigin = moveFromOrigin;
         model.ShowAllTypes = showAllTypes;

         ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/objects/object/links-diagram/copy-move-relations");
         return PartialView("~/Views/AM/LinkDiagram/_Copy.cshtml", model);
      }

      [HttpPost]
      [OverrideAuthorization]
      [AccessAuthorize(Roles = "AssetAdministrator,AssetRelationsManager",
         RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandConfigurationManagement)]
      public ActionResult Copy(CopyRelationsViewModel viewModel)
      {
         // A request with no target objects re-renders the dialog with a required-field error.
         if (viewModel.TargetObjects == null) {
            this.ModelState.AddModelError("TargetObjects", Resources.Localization.FillInThisField);
            ViewBag.HelpUrl = Infrastructure.Help.GetUrl("modules/mimerex-configuration-management/object-links");
            return PartialView("~/Views/AM/LinkDiagram/_Copy.cshtml", viewModel);
         }

         // The comma-separated ids are parsed lazily by Select. They are only read when
         // ObjectRelationService.Copy enumerates them. The JSON reports whether child relations
         // were involved and echoes the move flag.
         var targetObjects = viewModel.TargetObjects.Split(',').Select(int.Parse);
         IObjectRelationService objectRelationService = new ObjectRelationService();
         var hasChildRelations = objectRelationService.Copy(viewModel.SourceObject.Id.Value, targetObjects, viewModel.MoveFromOrigin);

         return Json(new { hasChildRelations, viewModel.MoveFromOrigin });
      }

      [HttpPost]
      public async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.JsonResult> SuggestObjectsForRelationAsync(SuggestQueryModel model, System.Threading.CancellationToken cancellationToken)
      {
         // The "suggestion" type searches objects by name and returns at most 50 of them, mapped
         // to id, name, icon and path. The "value" type always returns an empty list. Any other
         // type ends the request with HTTP 400.
         if (model.Type == "suggestion")
         {
            var searchedObjects = (await _objectsService.GetObjectsByNameAsync(model.Query, cancellationToken)).ToList();
            const int maxObjectsCounter = 50;
            var searchedObjectsLimited = new List<ObjectSuggestViewModel>();
            foreach (var searchedObject in searchedObjects.Take(maxObjectsCounter))
               searchedObjectsLimited.Add(new ObjectSuggestViewModel
               {
                  Id = searchedObject.Id,
                  Name = searchedObject.Name,
                  IconId = searchedObject.IconId,
                  Path = searchedObject.Path
               });
            return Json(searchedObjectsLimited);
         }

         if (model.Type == "value")
         {
            var editRelationModel = new List<ObjectSuggestViewModel>();
            return Json(editRelationModel);
         }

         throw new CustomHttpException(System.Net.HttpStatusCode.BadRequest, $"Unrecognized ticket type {model.Type}");
      }

      /// <summary>
      /// Returns the data from ObjectRelationService.GetObjectsData for the given object ids as
      /// JSON, so the caller can update those nodes' health without reloading the whole diagram.
      /// </summary>
      [HttpPost]
      public ActionResult RefreshHealth(int[] objectIds)
      {
         IObjectRelationService objectService = new ObjectRelationService();
         var relationJson = objectService.GetObjectsData(objectIds);
         
         return Json(relationJson);
      }
   }
}

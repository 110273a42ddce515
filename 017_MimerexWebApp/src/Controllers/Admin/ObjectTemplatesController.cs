/*
 * Serves the administration pages for object templates. Templates are made by copying an existing
 * object under the object-templates special node, can be moved to another object type, and can be
 * exported and imported as XML. Form actions return partial views and re-render them with
 * ModelState errors when validation fails; after success they return JSON or redirect to the popup
 * closer. Import runs in two calls: ValidateImport parses the upload and caches the parsed model
 * under a new guid, and Import reads it back by that guid. Lists and SearchTree write the
 * grid-or-tree setting that Index reads.
 */
using Mimerex.API.AM;
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Model.XmlExport;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Objects;
using static Mimerex.WebApp.Models.tblNode;
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Repository.Common;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.ViewModels.AM;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using Mimerex.WebApp.Models.AM.Objects;
using static Mimerex.WebApp.Infrastructure.CacheIdUtils;
using Mimerex.API.AM.Exceptions;
using Object = Mimerex.API.AM.Object;

namespace Mimerex.WebApp.Controllers.Admin
{
    /// <summary>
    /// The class-level attribute requires one of the listed roles and the AM module combination for
    /// every action unless an action overrides it.
    /// </summary>
    [AccessAuthorize(Roles = "Administrator,AssetAdministrator,SettingsManager,TemplateAccessUser",
                       RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
    public class ObjectTemplatesController : Infrastructure.Controller
    {
        /// <summary>
        /// These two repositories are created inline for each controller instance, unlike the API
        /// repository and command service, which come from the constructor.
        /// </summary>
        public IObjectRepository objectRepository = new ObjectRepository();
        public IObjectTypeRepository objectTypeRepository = new ObjectTypeRepository();

        /// <summary>
        /// Used only by Export, to list the first-level children of the templates root when no ids
        /// are posted.
        /// </summary>
        public Mimerex.API.AM.Repository.Interfaces.IObjectRepository apiObjectRepository;

        private readonly ICommandsWrapperService commandsWrapperService;

        public ObjectTemplatesController(Mimerex.API.AM.Repository.Interfaces.IObjectRepository apiObjRepository, ICommandsWrapperService commandsWrapperService) : base("objects", AppIds.Admin)
        {
            this.commandsWrapperService = commandsWrapperService;
            apiObjectRepository = apiObjRepository;
        }

        /// <summary>
        /// Caching is switched off because the response depends on a per-user setting rather than
        /// on the URL, so a cached page could show the wrong view.
        /// </summary>
        [ResponseCache(Location = ResponseCacheLocation.None, Duration = 0, NoStore = true, VaryByQueryKeys = new[] { "*" })]
        public ActionResult Index(int? id = null)
        {
            // The setting holds the view the user opened last, because Lists sets it to true and
            // SearchTree sets it to false.
            if (CurrentUserSettings.AdminObjectTemplatesShowedAsGrid.Value)
            {
                return Lists(id);
            }
            else
            {
                return SearchTree(null, false, false, id);
            }            
        }

        #region Object Template

        /// <summary>
        /// The GET form starts with an empty ObjectTypeModel and carries ParentId and a non-null
        /// IsFromModal through to the POST.
        /// </summary>
        public ActionResult Create(int? parentId, bool? isFromModal)
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/object-templates/create-template");
            var model = new NewObjectTemplateModel
            {
                ObjectType = new ObjectTypeModel(),
                ParentId = parentId,
                IsFromModal = isFromModal ?? false
            };
            return PartialView("~/Views/Admin/ObjectTemplates/_New.cshtml", model);
        }

        [HttpPost]
        public ActionResult Create(NewObjectTemplateModel model, bool isPopup)
        {
            // A source template is always required; the new-type checks below apply only when a
            // new type is requested.
            if (model.TemplateId == null)
                ModelState.AddModelError("TemplateId", Localization.FillInThisField);

            if (model.CreateNewObjectType)
            {
                if (string.IsNullOrEmpty(model.ObjectType.Name))
                    ModelState.AddModelError("ObjectType.Name", Localization.FillInThisField);
                // The uniqueness lookup runs only for a non-empty name, so an empty name gets just
                // the fill-in error.
                if (!string.IsNullOrEmpty(model.ObjectType.Name) && objectTypeRepository.ClassNameExists(model.ObjectType.Name))
                    ModelState.AddModelError("ObjectType.Name", Localization.ClassNameAlreadyExists);
                if (model.ObjectType.IconId == 0 || model.ObjectType.IconId == null)
                    ModelState.AddModelError("ObjectType.IconId", Localization.FillInThisField);
            }


            if (!ModelState.IsValid)
            {
                // isPopup is passed to the view only on this error path.
                ViewBag.isPopup = isPopup;
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/object-templates/create-template");
                ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
                return PartialView("~/Views/Admin/ObjectTemplates/_New.cshtml", model);
            }

            // This is the default parent for new templates.
            int parentId = Object.GetSpecialObject(Mimerex.API.AM.Model.ObjectClass.Code.ObjectTemplates).intNodeId;

            try
            {
                // A given parent is kept only if it is itself a template. For example, ParentId 42
                // pointing at an ordinary object, or no ParentId at all, puts the copy under the
                // templates root.
                int? targetParentId = model.ParentId;
                if (targetParentId != null)
                {
                    var parent = Object.GetById(PersonPrincipal.CurrentPersonId, targetParentId.Value);
                    if (!parent.IsTemplate)
                    {
                        targetParentId = parentId;
                    }
                }
                else
                {
                    targetParentId = parentId;
                }

                // The source object is copied under the chosen parent, and the copy is then
                // flagged as a template before it is read back for its class.
                var createdObjTemplateId = Object.Create(PersonPrincipal.CurrentPersonId, model.TemplateId.Value, targetParentId, null);
                objectRepository.SetTemplate(createdObjTemplateId);
                int typeId = 0;

                var createdObjTemplateModel = Object.GetById(PersonPrincipal.CurrentPersonId, createdObjTemplateId);

                // The order matters. The new type is inserted with the copy's class as its base,
                // that class's properties are copied into it, the node is moved to the new type
                // with the chosen icon, it becomes the type's default template, and only then is
                // its name recalculated.
                if (model.CreateNewObjectType && createdObjTemplateId != 0)
                {
                    typeId = objectTypeRepository.Insert(model.ObjectType.Name, model.ObjectType.Computer, createdObjTemplateModel.lintClassId);
                    objectTypeRepository.CopyTypeProperties(createdObjTemplateModel.lintClassId, typeId);
                    objectTypeRepository.UpdateNodeClass(createdObjTemplateId, model.ObjectType.IconId, typeId);
                    objectTypeRepository.UpdateDefaultTemplate(typeId, createdObjTemplateId, true);
                    ObjectType.RecalcObjectName_Type(createdObjTemplateId);
                    return Json(new
                    {
                        Id = createdObjTemplateId,
                        CreateNew = model.IsFromModal,
                        TypeId = typeId
                    });
                }
                else
                {
                    // With no new type, the copy keeps the source's class, and that class id is
                    // returned as TypeId so the client gets a type id in both branches.
                    var classId = createdObjTemplateModel.lintClassId;

                    return Json(new
                    {
                        Id = createdObjTemplateId,
                        CreateNew = model.IsFromModal,
                        TypeId = classId
                    });
                }
            }
            catch (Exception ex)
            {
                // A failure anywhere in the create chain is shown as a TemplateId error in the
                // same form.
                ModelState.AddModelError("TemplateId", ex.Message);
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/object-templates/create-template");
                return PartialView("~/Views/Admin/ObjectTemplates/_New.cshtml", model);
            }
        }

        public ActionResult EditTemplate(string ids)
        {
            // ids is a comma-separated list of template node ids; it is kept as a raw string in
            // TemplateIds and split again in Edit.
            var objectIds = ids.ToIntList(',');

            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/object-templates/detail/edit");

            var model = new EditObjectTemplateModel();

            // The two branches give CanEditObjectType the value of "not the default template". For
            // example, a template that is the only one of its type but not the default can still
            // change type, while any default template cannot.
            if (objectIds.Count() == 1)
            {

                int templateId = objectIds.First();
                int templateOccurence = objectTypeRepository.ObjectTypeOccurence(templateId, true);
                bool defaultTemplate = objectTypeRepository.IsDefaultTemplate(templateId);
                var template = Object.GetById(PersonPrincipal.CurrentPersonId, templateId);

                if (template == null)
                {
                    // An id that resolves to no object is answered with 400.
                    throw new CustomHttpException(HttpStatusCode.BadRequest);
                }


                if (templateOccurence == 1 || defaultTemplate)
                {
                    model.CanEditObjectType = !defaultTemplate;
                }
                else
                {
                    model.CanEditObjectType = true;
                }

                // An occurrence count of 1 is what the code treats as the only template of its
                // type.
                model.IsSingleTemplate = templateOccurence == 1;
                model.DefaultTemplate = defaultTemplate;
                model.TypeId = template.lintClassId;

                model.ObjectType = new ObjectTypeModel();
                model.Multiselect = false;
            }
            else
            {
                // In multiselect, one selected template that is the only one of its type, or is a
                // default template, locks the type for the whole selection; the loop stops at the
                // first such template.
                foreach (var id in objectIds)
                {
                    int templateOccurence = objectTypeRepository.ObjectTypeOccurence(id, true);
                    bool defaultTemplate = objectTypeRepository.IsDefaultTemplate(id);
                    if (templateOccurence == 1 || defaultTemplate)
                    {
                        model.CanEditObjectType = false;
                        break;
                    }
                }
                model.Multiselect = true;
            }
            model.TemplateIds = ids;
            model.CreateNewObjectType = false;
            return View("~/Views/Admin/ObjectTemplates/_Edit.cshtml", model);
        }

        [HttpPost]
        public ActionResult Edit(EditObjectTemplateModel model, bool isPopup)
        {
            if (model == null)
            {
                return new EmptyResult();
            }

            // A type is required unless a new one is being created; a null TypeId is then set to 0
            // so later .Value reads give 0 instead of throwing.
            if ((model.TypeId == null || model.TypeId == 0) && !model.CreateNewObjectType)
                ModelState.AddModelError("TypeId", Localization.FillInThisField);

            if (model.TypeId == null)
                model.TypeId = 0;

            if (model.CreateNewObjectType)
            {
                if (string.IsNullOrEmpty(model.ObjectType.Name))
                    ModelState.AddModelError("ObjectType.Name", Localization.FillInThisField);
                if (!string.IsNullOrEmpty(model.ObjectType.Name) && objectTypeRepository.ClassNameExists(model.ObjectType.Name))
                    ModelState.AddModelError("ObjectType.Name", Localization.ClassNameAlreadyExists);
                if (model.ObjectType.IconId == 0 || model.ObjectType.IconId == null)
                    ModelState.AddModelError("ObjectType.IconId", Localization.FillInThisField);
            }

            if (!ModelState.IsValid)
            {
                ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
                ViewBag.isPopup = isPopup;
                // The help link depends on whether the form came with template ids.
                if (string.IsNullOrEmpty(model.TemplateIds))
                {
                    ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/object-templates/create-template");
                }
                else
                {
                    ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/object-templates/detail/edit");
                }
                return View("~/Views/Admin/ObjectTemplates/_Edit.cshtml", model);
            }

            var typeId = model.TypeId;

            // From here on typeId is the new type while model.TypeId stays the selected base type.
            // The default-template updates below use model.TypeId, and the class comparisons use
            // typeId.
            if (model.CreateNewObjectType)
            {
                typeId = objectTypeRepository.Insert(model.ObjectType.Name, model.ObjectType.Computer, model.TypeId.Value);
                objectTypeRepository.CopyTypeProperties(model.TypeId.Value, typeId.Value);
            }

            // int.Parse throws on any entry that is not a number.
            var templateIds = model.TemplateIds.Split(',').Select(int.Parse);
            foreach (var templateId in templateIds)
            {
                int templateOccurence = objectTypeRepository.ObjectTypeOccurence(templateId, true);
                bool defaultTemplate = objectTypeRepository.IsDefaultTemplate(templateId);
                // Each template is handled by case. The only template of its type that is not the
                // default just gets its default flag set against the selected type. Default
                // templates are skipped. All others go through the reassignment below.
                if (templateOccurence == 1 && !defaultTemplate)
                {
                    objectTypeRepository.UpdateDefaultTemplate(model.TypeId.Value, templateId, model.DefaultTemplate);
                }
                else if (!defaultTemplate)
                {                                      
                    var newTemplate = Object.GetById(PersonPrincipal.CurrentPersonId, templateId);

                    // This is the current default template node of the selected type. Its flag is
                    // cleared when that template is being edited with DefaultTemplate off, and set
                    // when the template already belongs to the target type and DefaultTemplate is
                    // on.
                    var oldDefaultTemplateId = objectTypeRepository.GetTemplateNodeId(model.TypeId.Value);
                    if (oldDefaultTemplateId.HasValue && oldDefaultTemplateId == templateId && !model.DefaultTemplate)
                    {
                        objectTypeRepository.UpdateDefaultTemplate(model.TypeId.Value, templateId, model.DefaultTemplate);
                    }
                    else if (newTemplate.lintClassId == typeId && model.DefaultTemplate)
                    {
                        objectTypeRepository.UpdateDefaultTemplate(model.TypeId.Value, templateId, model.DefaultTemplate);
                    }

                    // A template whose class differs from the target is moved to it. The icon
                    // comes from the new-type form or from the existing type, and a new type also
                    // gets this template as its default. The name is recalculated after the class
                    // change.
                    if (newTemplate != null && newTemplate.lintClassId != typeId)
                    {
                        var objectType = objectTypeRepository.GetById(typeId.Value);
                        var iconId = model.CreateNewObjectType ? model.ObjectType.IconId : objectType.IconId;

                        if (model.CreateNewObjectType)
                            objectTypeRepository.UpdateDefaultTemplate(typeId.Value, templateId, true);

                        objectTypeRepository.UpdateNodeClass(templateId, iconId, objectType.TypeId);
                        ObjectType.RecalcObjectName_Type(templateId);
                    }
                    // The old default template's name is recalculated too, since its default
                    // status may have changed above.
                    if (oldDefaultTemplateId.HasValue)
                        ObjectType.RecalcObjectName_Type(oldDefaultTemplateId.Value);
                }
            }
            // The popup closer receives typeId, which is the new type's id when one was created.
            return RedirectToAction("Index", "PopupEmpty", new
            {
                actionMessageId = "objectTemplate",
                id = typeId,
                returnUrl = "objecttemplatesuggest"
            });
        }

        public ActionResult Lists(int? id = null)
        {
            // Opening the grid stores grid as the user's preferred view for Index.
            CurrentUserSettings.AdminObjectTemplatesShowedAsGrid.Value = true;
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/object-templates");
            var model = new ObjectsViewModel
            {
                Grid = new Models.ObjectTemplates.ObjectTemplatesGrid(),
                RecycleBinId = Object.GetSpecialObject(Mimerex.API.AM.Model.ObjectClass.Code.RecycleBin).intNodeId
            };

            // The optional id is preselected in the grid.
            if (id.HasValue)
                model.SelectedObjectIds.Add(id.Value);

            return View("~/Views/Admin/ObjectTemplates/Lists.cshtml", model);
        }
        #endregion

        #region Object Type

        /// <summary>
        /// type is a JSON-serialized ObjectTypeModel from the client. A non-zero TypeId that
        /// matches a stored type replaces the client values entirely; otherwise the client values
        /// are shown as sent.
        /// </summary>
        public ActionResult EditType(string type, bool create = false, bool multiselect = false)
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/object-templates/create-template/object-type");
            var model = JsonConvert.DeserializeObject<ObjectTypeModel>(type);

            //during update of object type                      
            if (model.TypeId != 0)
            {
                var objectType = objectTypeRepository.GetById(model.TypeId);
                if (objectType != null)
                    model = objectType;
            }

            ViewBag.Multiselect = multiselect;
            return PartialView("~/Views/Admin/ObjectTemplates/_EditObjectTypeDetail.cshtml", model);
        }

        [HttpPost]
        public ActionResult EditTypeDetail(ObjectTypeModel model)
        {
            // Only existing types are edited here, so a TypeId of 0 is rejected with 400.
            if (model.TypeId == 0)
            {
                throw new CustomHttpException(HttpStatusCode.BadRequest);
            }

            // Ids below 5000 get this flag, and its only use is to allow an empty name.
            bool typeIsDefault = model.TypeId < 5000;
            var oldObjectType = objectTypeRepository.GetById(model.TypeId);

            if (string.IsNullOrEmpty(model.Name) && !typeIsDefault)
                ModelState.AddModelError("Name", Localization.FillInThisField);

            // Uniqueness is checked only when the name differs from the stored one, so saving a
            // type under its own name passes.
            if (!string.IsNullOrEmpty(model.Name) && model.Name != oldObjectType.Name && objectTypeRepository.ClassNameExists(model.Name))
                ModelState.AddModelError("Name", Localization.ClassNameAlreadyExists);

            // The icon is required for every type except TypeId 1, and the object name template
            // for every type except TypeId 6.
            if (model.TypeId != 1 && (model.IconId == 0 || model.IconId == null))
                ModelState.AddModelError("IconId", Localization.FillInThisField);

            if (string.IsNullOrEmpty(model.ObjectNameTemplate) && model.TypeId != 6)
                ModelState.AddModelError("ObjectNameTemplate", Localization.FillInThisField);

            if (!ModelState.IsValid)
            {
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/object-templates/create-template/object-type");
                return PartialView("~/Views/Admin/ObjectTemplates/_EditObjectTypeDetail.cshtml", model);
            }

            if (model.TypeId != 0)
            {
                ObjectType.Edit(model.TypeId, model.Name, model.IconId, model.ObjectNameTemplate);
            }
            // On success the client receives the number 0 instead of a view.
            return Json(0);
        }
        #endregion

        /// <summary>
        /// Every outcome is returned as JSON with an IsError flag, so the client reads errors from
        /// the body rather than from the status code.
        /// </summary>
        [HttpPost]
        public ActionResult Delete(IEnumerable<int> ids)
        {
            try
            {
                Object.Delete(ids, true);
                return Json(new
                {
                    IsError = false,
                });
            }
            catch (InvalidBulkDeleteException ex)
            {
                // A bulk delete failure also reports which ids failed, so the client can point
                // them out.
                return Json(new
                {
                    IsError = true,
                    Error = ex.Message,
                    FailedObjectIds = ex.FailedObjectIds
                });
            }
            catch (Exception ex)
            {
                return Json(new
                {
                    IsError = true,
                    Error = ex.Message
                });
            }
        }

        /// <summary>
        /// Stores tree as the preferred view, then hands the filters to the shared Objects tree
        /// with the Templates purpose.
        /// </summary>
        public ActionResult SearchTree(string searchedText = null, bool searchInNames = false, bool searchInProperties = false, int? selectedNodeId = null, bool modal = false)
        {
            CurrentUserSettings.AdminObjectTemplatesShowedAsGrid.Value = false;
            return RedirectToAction("SearchTree", "Objects", new { searchedText, searchInNames, searchInProperties, selectedNodeId, modal, purpose = Models.Objects.ObjectTreePurpose.Templates });
        }

        [OverrideAuthorization]
        public async Task<JsonResult> SuggestObjectClasses(SuggestQueryModel model, int? typeId, CancellationToken cancellationToken)
        {
            // The linked source cancels the repository calls when either the action token or the
            // client abort fires.
            var cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, this.HttpContext.RequestAborted);

            // Free-text mode returns at most 100 matches. The icon URL includes the icon cache
            // version so that changed icons are fetched again.
            if (model.Type == "suggestion")
            {
                var suggests = new List<SuggestNodeModel>();
                var names = await objectRepository.SuggestObjectClasses(model.Query, typeId, cancellationSource.Token);
                foreach (var val in names.Take(100))
                {
                    suggests.Add(new SuggestNodeModel
                    {
                        Id = val.Id,
                        Name = val.Name,
                        IconUrl = Url.DefaultAction("Icon", "Object", new { id = val.IconId, version = CacheParams.ObjectIcons.Value }),
                        Path = val.Path
                    });
                }
                return Json(suggests);
            }

            // Value mode resolves ids already chosen. The query is split on the first character of
            // Delimiter, and entries that are not positive integers or that find no class are
            // skipped. For example, "12,abc,-3,40" with "," looks up only 12 and 40.
            if (model.Type == "value")
            {
                List<SuggestNodeModel> suggests = new List<SuggestNodeModel>();

                if (!string.IsNullOrEmpty(model.Query))
                {
                    var values = model.Query.Split(model.Delimiter[0]);

                    foreach (var value in values)
                    {
                        int intVal;
                        if (int.TryParse(value, out intVal) && intVal > 0)
                        {
                            var val = await objectRepository.SuggestSpecificObjectClassValue(intVal, cancellationSource.Token);
                            if (val != null)
                            {
                                suggests.Add(new SuggestNodeModel
                                {
                                    Id = val.Id,
                                    Name = val.Name,
                                    Info = val.Info,
                                    Path = val.Path,
                                    IconUrl = Url.DefaultAction("Icon", "Object", new { id = val.IconId, version = CacheParams.ObjectIcons.Value }),
                                    NameWithPath = val.Name
                                });
                            }
                        }
                    }
                }

                return Json(suggests);
            }

            // Any other Type value is answered with 400.
            throw new CustomHttpException(HttpStatusCode.BadRequest, $"Unrecognized ticket type {model.Type}");
        }

        #region export import
        
        [HttpPost]
        public FileStreamResult Export([FromBody] DownloadObjectsModel model)
        {
            // A missing or empty id list exports every first-level child of the templates root.
            if (model.ObjectIds == null || !model.ObjectIds.Any())
            {
                int _objecttemplatesid = Object.GetSpecialObject(API.AM.Model.ObjectClass.Code.ObjectTemplates).intNodeId;
                model.ObjectIds = apiObjectRepository.GetFirstLevelChildIds(_objecttemplatesid, false);
            }

            // IncludeSubtree is passed to Object.Export, and the file name carries the local time
            // stamp in yyyyMMdd-HHmm form.
            var stream = Object.Export(model.ObjectIds?.ToList(), model.IncludeSubtree);
            return new FileStreamResult(stream, "application/xml")
            {
                FileDownloadName = "objectTemplates-" + DateTime.Now.ToString("yyyyMMdd-HHmm") + ".xml"
            };
        }

        [HttpPost]
        public ActionResult ValidateImport(IFormFile file, int? parentTemplateId)
        {
            // An absent or zero-length upload is rejected with 400 before it is parsed.
            if (file == null || file.Length == 0)
            {
                throw new CustomHttpException(HttpStatusCode.BadRequest);
            }

            ExportRootXmlModel model;
            // DTDs cause the reader to fail, and with no resolver no external resources are
            // fetched while parsing.
            var settings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null
            };
            using (var stream = file.OpenReadStream())
            {
                using (var reader = XmlReader.Create(stream, settings))
                {
                    var serializer = new XmlSerializer(typeof(ExportRootXmlModel));
                    model = (ExportRootXmlModel)serializer.Deserialize(reader);
                }
            }

            var validationModel = Object.ValidateImport(model, parentTemplateId, true);
            validationModel.FileName = file.FileName;
            // The import command is offered only when validation passed.
            if (validationModel.IsValid)
            {
                ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.ImportObjectTemplates);
            }

            // The new guid links this validation to the later Import call. The parsed model, not
            // the file, is cached, with 60 as its lifetime argument.
            validationModel.XmlGuid = Guid.NewGuid().ToString();
            validationModel.BuildHtml(false);
            CacheUtil.UpdateOrCreateItem(ObjectTemplateImportModel(validationModel.XmlGuid), model, 60);
            return View("~/Views/Admin/ObjectTemplates/ValidateImport.cshtml", validationModel);
        }

        public JsonResult Import(int? parentTemplateId, string xmlGuid)
        {
            ExportRootXmlModel model;
            // Import depends on an earlier ValidateImport with the same guid whose cache entry
            // still exists; the model is never parsed here.
            CacheUtil.TryGetFromCache(ObjectTemplateImportModel(xmlGuid), out model);
            
            var importViewModel = Object.Import(model, parentTemplateId, true);
            importViewModel.BuildHtml(true);

            // Only the built HTML summary of the import is returned to the client.
            return Json(importViewModel.HtmlInfo);
        }
        #endregion
    }
}

/*
 * Creates, copies, moves, removes and replaces objects in the node tree, and finds or builds the
 * organizational-structure folder that an imported user belongs in. Several entry points first
 * check a person's object rights or global role, then hand tree and property work to the
 * repositories. They finish with cache refreshes, history records, auto-action callbacks and
 * webhooks. Object creation goes through CopySingleObject and then PostCreate, which refreshes
 * paths, fills sequence-generated property values and assigns a default detection profile. Move
 * and Remove share MoveCommonPart, which moves objects in bulk inside one transaction and raises
 * events only after that transaction commits.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Mimerex.API.AM.Exceptions;
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Repository;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.Resources;
using Mimerex.Context.DB;
using Microsoft.Data.SqlClient;
using static Mimerex.API.AM.Model.ObjectClass;
using static Mimerex.API.Common.Model.Database.RoleBehavior;
using static Mimerex.API.Common.Model.Database.tblClass;
using static Mimerex.API.Common.Model.Database.tblKind;

namespace Mimerex.API.AM.Service.Implementation
{
    /// <summary>
    /// Holds no per-call state except the readonly collaborators and the class-to-kind map, so each
    /// method's behaviour depends only on its arguments and the repositories.
    /// </summary>
    class ObjectService : ServiceBase, IObjectService
    {
        /// <summary>
        /// Supplies the scopes whose transactions wrap the multi-step deletes in EmptyRecycleBin
        /// and Remove and the bulk move in MoveCommonPart.
        /// </summary>
        private readonly IDbContext dbContext;

        private readonly IPersonRepository personRepository;

        /// <summary>
        /// Main store for nodes: lookups, copies, parent rows, history, moves, deletes and the
        /// organizational-structure queries all go through it.
        /// </summary>
        private readonly IObjectRepository objectRepository;

        /// <summary>
        /// Handles property copying, cache refreshes, sequence values and required-property alerts
        /// after objects are created or copied.
        /// </summary>
        private readonly IObjectPropertyRepository objectPropertyRepository;

        private readonly IObjectClassRepository objectClassRepository;

        private readonly IPersonRightsService personRightsService;

        private readonly ILicenseService licenseService;

        /// <summary>
        /// Answers the per-object permission checks used before creating, reading and replacing
        /// objects.
        /// </summary>
        private readonly IObjectRightService objectRightService;

        private readonly IDetectionRepository detectionRepository;

        private readonly IObjectPropertyService objectPropertyService;

        /// <summary>
        /// Tells whether a custom move interface is active and runs its OnObjectMoving validation
        /// and OnObjectMoved notification.
        /// </summary>
        private readonly IObjectAutoActionService objectAutoActionService;

        /// <summary>
        /// Gives the person id recorded as the mover and passed to auto actions, licensing and
        /// responsibility checks during moves and removals.
        /// </summary>
        private readonly ICurrentPersonService currentPersonService;

        /// <summary>
        /// Read here only for the AM_BulkMoveNodesCnt setting that sets the move chunk size.
        /// </summary>
        private readonly IPropertyRepository propertyRepository;

        private readonly IWebhookService webhookService;

        private readonly IObjectTypeService objectTypeService;

        private readonly IActivationKeyService activationKeyService;

        private readonly IDbRepository dbRepository;

        private readonly ITenantLogService tenantLogService;

        /// <summary>
        /// Checks and clears object references held by object rules before objects are moved into
        /// an organization or deleted.
        /// </summary>
        private readonly IObjectRulesService objectRuleService;

        private readonly IObjectRuleRepository objectRuleRepository;

        private readonly IObjectRelationService objectRelationService;

        // Static mapping between organizational structure classes and property that determines the name (or value)
        // of the object created from the organizational structure class.
        // If there is a class that determines an organizational entity, the class must be included in mapping.
        // Otherwise the user is imported to the general "Imported from Entra ID" folder.
        private IDictionary<ClassCode, KindCode> classKindMapping = new Dictionary<ClassCode, KindCode>()
        {
            { ClassCode.Organization, KindCode.Company },
            { ClassCode.Department, KindCode.Department },
            { ClassCode.Country, KindCode.Country },
            { ClassCode.City, KindCode.City },
            { ClassCode.Street, KindCode.Street }
        };

        /// <summary>
        /// Stores every collaborator exactly as given, without null checks, so a missing
        /// registration only shows up when a method first uses that dependency.
        /// </summary>
        public ObjectService(IDbContext dbContext, IPersonRepository personRepository, IObjectRepository objectRepository, IObjectPropertyRepository objectPropertyRepository, IObjectClassRepository objectClassRepository, IPersonRightsService personRightsService, ILicenseService licenseService, IObjectRightService objectRightService, IDetectionRepository detectionRepository, IObjectPropertyService objectPropertyService, IObjectAutoActionService objectAutoActionService, ICurrentPersonService currentPersonService, IPropertyRepository propertyRepository, IWebhookService webhookService, IObjectTypeService objectTypeService, IActivationKeyService activationKeyService, IDbRepository dbRepository, ITenantLogService tenantLogService, IObjectRulesService objectRuleService, IObjectRuleRepository objectRuleRepository, IObjectRelationService objectRelationService)
        {
            this.dbContext = dbContext;
            this.personRepository = personRepository;
            this.objectRepository = objectRepository;
            this.objectPropertyRepository = objectPropertyRepository;
            this.objectClassRepository = objectClassRepository;
            this.personRightsService = personRightsService;
            this.licenseService = licenseService;
            this.objectRightService = objectRightService;
            this.detectionRepository = detectionRepository;
            this.objectPropertyService = objectPropertyService;
            this.objectAutoActionService = objectAutoActionService;
            this.currentPersonService = currentPersonService;
            this.propertyRepository = propertyRepository;
            this.webhookService = webhookService;
            this.objectTypeService = objectTypeService;
            this.activationKeyService = activationKeyService;
            this.dbRepository = dbRepository;
            this.tenantLogService = tenantLogService;
            this.objectRuleService = objectRuleService;
            this.objectRuleRepository = objectRuleRepository;
            this.objectRelationService = objectRelationService;
        }

        /// <summary>
        /// Create new object based on its object type template
        /// </summary>
        /// <param name="objectClass">class id and tSequence id can be used here</param>
        /// <param name="name"></param>
        /// <param name="parentObjectId">object will be added under this parent object (null will depend on database default value)</param>
        /// <returns></returns>
        public int Create(int objectClass, string name, int? parentObjectId, int? creatorPersonId, bool validateParams = true, bool skipGenerateFromSequence = false, int? computerSetId = null, DateTime? created = null)
        {
            // With validateParams false, nothing is looked up in advance, and a missing class,
            // parent, creator or computer set shows up only as whatever CreateFromTemplate does
            // with it.
            if (validateParams)
            {
                var classObj = objectClassRepository.GetById(objectClass);
                if (classObj == null)
                {
                    throw new ArgumentException(Localization.ObjectClassDoesNotExist);
                }

                // GetValueOrDefault makes null and 0 mean the same thing here: no parent to check.
                // Only a non-zero id is looked up.
                if (parentObjectId.GetValueOrDefault() != 0)
                {
                    var dbObj = objectRepository.GetById(parentObjectId.Value);
                    if (dbObj == null)
                    {
                        throw new ArgumentException(Localization.ParentObjectDoesNotExist);
                    }
                }

                // Unlike the parent and computer-set checks, this one tests only for null, so a
                // creator id of 0 is still looked up and rejected if no such person exists.
                if (creatorPersonId != null)
                {
                    var creatorPerson = personRepository.GetById(creatorPersonId.Value);
                    if (creatorPerson == null)
                    {
                        throw new ArgumentException(Localization.UserDoesNotExist);
                    }
                }

                if (computerSetId.GetValueOrDefault() != 0)
                {
                    var dbObj = objectRepository.GetById(computerSetId.Value);
                    if (dbObj == null)
                    {
                        throw new ArgumentException(Localization.ComputerSetDoesNotExist);
                    }
                }
            }

            // A null name is passed on as an empty string. A null parent goes through unchanged,
            // so the repository decides where the object goes.
            return objectRepository.CreateFromTemplate(objectClass, name ?? "", parentObjectId, creatorPersonId, skipGenerateFromSequence, computerSetId, created);
        }

        /// <summary>
        /// Builds an object from a template object rather than a class. The template node is
        /// copied, an asset set also gets its direct child templates copied into it, and then the
        /// shared post-creation steps run on the new root.
        /// </summary>
        public int Create(int personId, int templateObjectId, int? parentObjectId, IEnumerable<int> excludeGeneratingPropertyKindIds = null, bool isSample = false)
        {
            Log.Trace("{PersonId} {TemplateObjectId} {ParentObjectId} {IsSample}", personId, templateObjectId, parentObjectId, isSample);

            // A null parent becomes 0, which CopySingleObject treats as "no parent": the copy goes
            // in at the top level and the rights check is made against id 0.
            int newId = CopySingleObject(personId, templateObjectId, parentObjectId.HasValue ? parentObjectId.Value : 0, isSample);

            // The class is read from the new copy rather than the template. Only sets of the
            // AssetSet class get their child templates copied.
            var isAssetSet = objectRepository.GetById(newId).lintClassId == (int) ObjectClass.Code.AssetSet;

            if (isAssetSet)
            {
                //if there are child templates for asset set, copy them to set
                var childTemplateIds = objectRepository.GetFirstLevelChildIds(templateObjectId, false);
                // Only first-level children are copied, each with CopySingleObject, so
                // grandchildren of the template are not carried over and the children get no
                // PostCreate of their own.
                foreach (var childTemplateId in childTemplateIds)
                {
                    CopySingleObject(personId, childTemplateId, newId, isSample);
                }
            }

            // calculateRequiredPropAlert is false here because the alert is calculated just below
            // over the right set of ids.
            PostCreate(personId, newId, parentObjectId, excludeGeneratingPropertyKindIds, false );

            // For an asset set, the alert covers the ids returned by GetComputerSetIds, joined
            // with commas (for example "41,42,43"). Otherwise it covers only the new id.
            var idsToCalculateReqProp = isAssetSet ? string.Join(",", objectRepository.GetComputerSetIds(newId)) : newId.ToString();
            objectPropertyRepository.CalculateRequiredPropertyAlert(idsToCalculateReqProp, false);
            // Recalculates object names over the new subtree after property values have been
            // generated, so names built from those values pick them up.
            objectPropertyRepository.RecalcObjectNameSubtree(newId);

            return newId;
        }

        /// <summary>
        /// Copies a whole subtree, template and all descendants, under parentObjectId, then runs
        /// PostCreate once on the new root with the required-property alert turned on.
        /// </summary>
        public int Copy(int personId, int templateObjectId, int parentObjectId)
        {
            Log.Trace("{PersonId} {TemplateObjectId} {ParentObjectId}", personId, templateObjectId, parentObjectId);

            // Rejects a destination that is the template itself or lies under it. Otherwise the
            // recursive copy would also copy its own new nodes.
            if (objectRepository.IsChildOfParent(parentObjectId, templateObjectId))
            {
                throw new CopyObjectException(Localization.ObjectCannotBeCopiedToItself);
            }

            int newId = CopyObjectSubtree(personId, templateObjectId, parentObjectId);

            PostCreate(personId, newId, parentObjectId, null, true);

            return newId;
        }

        /// <summary>
        /// Shared finishing steps for Create and Copy. The node path must be refreshed first,
        /// because the template-area test and the cache update below read the tree position of the
        /// new object.
        /// </summary>
        private void PostCreate(int personId, int newObjectId, int? parentObjectId, IEnumerable<int> excludeGeneratingPropertyKindIds = null, bool calculateRequiredPropAlert = false)
        {
            objectRepository.RefreshNodePath(newObjectId);

            if (parentObjectId != null)
            {
                // Runs only when a parent was given. Lets the parent decide the new object's
                // discarded and removed flags.
                objectRepository.SetAsDiscardedAndRemovedByParent(new List<int>() { newObjectId }, parentObjectId.Value);
            }

            // Objects placed under templates, samples or property categories are kept as
            // templates, so no sequence numbers are taken for them.
            var isInTemplatesSamplesOrPropCategories = objectRepository.IsInTemplatesSamplesOrPropCategories(newObjectId);
            if (!isInTemplatesSamplesOrPropCategories)
            {
                GeneratePropertyValuesFromIdSeq(personId, newObjectId, excludeGeneratingPropertyKindIds, calculateRequiredPropAlert);
            }

            objectPropertyRepository.UpdateCacheForSubtree(newObjectId);

            var newObject = objectRepository.GetById(newObjectId);
            // The object is read again after all earlier steps, and it gets the default detection
            // profile only if none was copied from the template.
            if (!newObject.DetectProfileId.HasValue)
            {
                detectionRepository.SetDetectionProfileToDefault(newObjectId);
            }
        }

        /// <summary>
        /// Depth-first copy. Each node is copied under the copy of its parent, so the new node's id
        /// must exist before its children are processed.
        /// </summary>
        private int CopyObjectSubtree(int personId, int templateObjectId, int parentObjectId)
        {
            Log.Trace("{PersonId} {TemplateObjectId} {ParentObjectId}", personId, templateObjectId, parentObjectId);

            int newObjectId = CopySingleObject(personId, templateObjectId, parentObjectId);

            var firstLevelChildIds = objectRepository.GetFirstLevelChildIds(templateObjectId, false);
            foreach (var childId in firstLevelChildIds)
            {
                CopyObjectSubtree(personId, childId, newObjectId);
            }

            // Runs after the children are copied, so the alert of each node is computed once its
            // whole copied subtree exists.
            objectPropertyRepository.CalculateRequiredPropertyAlert(newObjectId.ToString(), false);

            return newObjectId;
        }
        /// <summary>
        /// Copies a single object from template including its properties
        /// </summary>
        /// <param name="personId"></param>
        /// <param name="templateObjectId"></param>
        /// <param name="parentObjectId"></param>
        /// <param name="isSample"></param>
        /// <returns> newly created object id</returns>
        private int CopySingleObject(int personId, int templateObjectId, int parentObjectId, bool isSample = false)
        {
            // Every copy path leads here. It checks that the destination and source exist, checks
            // the create right, copies the node and its parent rows and properties, records
            // history and fires the created webhook.
            Log.Trace("{PersonId} {TemplateObjectId} {ParentObjectId} {IsSample}", personId, templateObjectId, parentObjectId, isSample);

            tblNode destObject;
            if (parentObjectId == 0)
            {
                // With no parent, a blank node stands in as the destination, which only supplies
                // values for the history entry. Its id of 0 makes CopyObjectAddHistory write the
                // template-side entry alone.
                destObject = new tblNode();

            }
            else
            {
                destObject = objectRepository.GetById(parentObjectId) ?? throw new ArgumentException(Localization.DestinationObjectDoesNotExist);
            }

            // The special Template object is looked up so the copy knows whether it is landing
            // inside the template area. The repository Copy call receives that as
            // isDestInTemplate.
            tblNode templateObject = objectRepository.GetSpecialObjectByClassId(Code.SpecObjTemplate);
            bool isDestInTemplate = objectRepository.IsChildOfParent(parentObjectId, templateObject.intNodeId);

            tblNode objectToCopy = objectRepository.GetById(templateObjectId);
            if (objectToCopy == null)
            {
                throw new ArgumentException(Localization.ObjectDoesNotExist);
            }
            int newObjectId = 0;

            // The create right is checked on the destination, not the source. With parentObjectId
            // 0 the check is made against id 0.
            if (!objectRightService.HasUserObjectRight(personId, parentObjectId, ObjectRight.Right.CanObjectCreate))
            {
                throw new UnauthorizedAccessException(Localization.DontHavePermissionToCreateNewObject);
            }

            // A 0 parent becomes null for the repository. The template's discarded flag and the
            // current UTC time are handed to the new node.
            newObjectId = objectRepository.Copy(templateObjectId, (parentObjectId == 0 ? null : parentObjectId), isDestInTemplate, objectToCopy.IsDiscarded, DateTime.UtcNow, isSample);

            if (parentObjectId > 0)
            {
                // Parent rows are copied from the destination first, and then the node is added as
                // its own parent. The ancestor set has to be complete before inherited properties
                // are inserted below.
                objectRepository.CopyParents(parentObjectId, newObjectId);
            }
            objectRepository.AddParentToSelf(newObjectId);

            // Own property values are copied before inherited ones are inserted, so the inherited
            // insert runs against a node whose own values are already present.
            objectPropertyRepository.CopyObjectProperties(templateObjectId, newObjectId);
            objectPropertyRepository.InsertInheritedProperties(newObjectId);

            // When the source object is of the SpecObjUsers class, the copy is set as the person
            // responsible for its own assets rather than keeping the template's value.
            if (objectToCopy.lintClassId == (int) Code.SpecObjUsers)
            {
                objectPropertyRepository.SetPersonResponsibleForAssetOnUserToSelf(newObjectId);
            }

            CopyObjectAddHistory(personId, destObject, objectToCopy, newObjectId);

            objectPropertyRepository.UpdateCacheAfterObjectCreated(newObjectId);

            var newObj = objectRepository.GetById(newObjectId);

            // The node is read back to confirm the copy exists before the webhook fires. A missing
            // row turns into an InvalidOperationException instead of returning an id that cannot
            // be used.
            if (newObj != null)
            {
                webhookService.WhenObjectCreated(newObjectId);
                return newObj.intNodeId;
            }
            else
            {
                throw new InvalidOperationException(Localization.ErrorWhileCopyingObject);
            }
        }

        /// <summary>
        /// Takes the next value from each property's id sequence and writes it through the
        /// auto-action-aware property update. With objectSetId set, it works over the rows returned
        /// for that set; otherwise over the rows of the single object.
        /// </summary>
        public void GeneratePropertyValuesFromIdSeq(int personId, int objectId, IEnumerable<int> excludePropertyKindIds = null, bool calculateRequiredPropAlert = false, int objectSetId = 0)
        {
            Log.Trace("{PersonId} {ObjectId} {CalculateRequiredPropAlert} {ObjectSetId}", personId, objectId, calculateRequiredPropAlert, objectSetId);

            // Null and empty exclusion lists both give an empty set, so the filters below can call
            // Contains without null checks.
            var excludeIds = excludePropertyKindIds != null && excludePropertyKindIds.Any() ? new HashSet<int>(excludePropertyKindIds) : new HashSet<int>();
            IEnumerable<ObjectPropertySeqModel> source;
            if (objectSetId > 0)
            {
                // In set mode, the exclusion applies only to rows of objectId itself. Other
                // members of the set keep every kind. For example, with kind 7 excluded, a row
                // (NodeId = objectId, KindId 7) is skipped, but the same kind on another node
                // still gets a value.
                source = objectPropertyRepository.GetPropertyAndSeqIdForUpdate(objectSetId).Where(p => p.NodeId != objectId || !excludeIds.Contains(p.KindId));
            }
            else
            {
                source = objectPropertyRepository.GetPropertyAndSeqIdForUpdate(objectId).Where(p => !excludeIds.Contains(p.KindId));
            }

            foreach (var ps in source)
            {
                // Each property row takes its own sequence value, so every call uses up numbers
                // even if the update later leaves the value unchanged.
                var val = objectPropertyRepository.GetNextSeqValue(ps.SeqId);
                objectPropertyService.UpdateValueAutoAction(ps.NodeId, ps.KindId, personId, val, AssetAutoAction.AutoActionTypes.None, false, true);
            }

            // Any() checks the filtered sequence again after the loop, so the alert is
            // recalculated only when at least one row qualified and the caller asked for it.
            if (source.Any() && calculateRequiredPropAlert)
            {
                objectPropertyRepository.CalculateRequiredPropertyAlert(objectId.ToString(), false);
            }
        }

        /// <summary>
        /// Writes two history entries: one on the new object pointing back to its destination, and
        /// one on the destination pointing to the new object under the template's name.
        /// </summary>
        private void CopyObjectAddHistory(int personId, tblNode parentObj, tblNode templateObj, int newObjectId)
        {
            Log.Trace("{PersonId} {NewObjectId}", personId, newObjectId);

            // OpObjectName joins the destination's path and name with a slash, so a folder with
            // path "/Root" and name "IT" gives "/Root/IT".
            var objectHistory = new ObjectHistoryModel()
            {
                ObjectId = newObjectId,
                PersonId = personId,
                Flags = 1280,//HistoryFlags.AssetCopyedFromTemplate
                OpObjectId = parentObj.intNodeId != 0 ? parentObj.intNodeId : (int?)null,
                OpObjectName = parentObj.txtPath + "/" + parentObj.txtName
            };

            objectRepository.AddHistory(objectHistory);

            // The destination-side entry is skipped when there is no real parent, which is the
            // blank node with id 0.
            if (parentObj.intNodeId > 0)
            {
                objectHistory = new ObjectHistoryModel()
                {
                    ObjectId = parentObj.intNodeId,
                    PersonId = personId,
                    Flags = 1024,//HistoryFlags.TemplateCopyedToFolder
                    OpObjectId = newObjectId,
                    OpObjectName = templateObj.txtName
                };

                objectRepository.AddHistory(objectHistory);
            }
        }

        /// <summary>
        /// Only global asset administrators may empty the bin. The checks run in order: responsible
        /// users, licensed organizations, rule usage. The first one that fails stops the call
        /// before anything is deleted.
        /// </summary>
        public void EmptyRecycleBin(int personId, bool forceCheck = false)
        {
            Log.Trace("{PersonId} {ForceCheck}", personId, forceCheck);

            if (personRightsService.HaveGlobalRole(personId, BehaviorId.AssetAdministrators, true))
            {
                // GetSpecial returns null when the bin node cannot be found, and that is reported
                // as a separate error rather than causing a null access.
                var trash = GetSpecial(Code.SpecObjTrash);
                if (trash == null)
                {
                    throw new InvalidOperationException(Localization.RecycleBinHasNotBeenFound);
                }

                if (objectRepository.RecycleBinCheckResponsibility(trash.intNodeId))
                {
                    throw new InvalidOperationException(Localization.ResponsibleUserInRecycleBin);
                }

                if (objectRepository.RecycleBinCheckLicenses(trash.intNodeId))
                {
                    throw new InvalidOperationException(Localization.LicensedOrganizationInRecycleBin);
                }
                var objectIds = objectRepository.GetRecycleBinObjectIds(trash.intNodeId).ToList();
                // The rule check is skipped when forceCheck is set or the bin is empty. In that
                // case no confirmation is needed, and the rule references are removed inside the
                // transaction instead.
                bool isRuleUsed = !forceCheck && objectIds.Count != 0 && objectRuleService.IsObjectUsedInRule(string.Join(",", objectIds));
                if (isRuleUsed)
                {
                    // The message ends with the continue prompt. A repeat call with forceCheck
                    // true passes this point and removes the rule references.
                    throw new InvalidOperationException(Localization.MovedObjectsUsedInObjectRules + "\r\n" + Localization.DoYouWantToContinue);
                }
                // Rule cleanup, log-reference clearing and the delete share one transaction, so a
                // failed delete leaves the rules untouched.
                using (var scope = dbContext.GetScope())
                {
                    scope.BeginTransaction();

                    if (objectIds.Count != 0)
                    {
                        if (forceCheck)
                        {
                            objectRuleService.RemoveObjectsFromRules(objectIds);
                        }
                        // Rule log references are cleared on every non-empty delete, forced or
                        // not, so that log rows do not still point at deleted objects.
                        objectRuleRepository.ClearObjectRuleLogReferences(objectIds);
                    }
                    objectRepository.Delete(trash.intNodeId.ToString(), true);

                    scope.CommitTransaction();
                }
            }
            else
            {
                throw new UnauthorizedAccessException(Localization.DontHavePermissionToEmptyRecycleBin);
            }
        }

        /// <summary>
        /// Returns null without querying when the code is not a special class, so callers such as
        /// EmptyRecycleBin and Remove depend on the code they pass being special.
        /// </summary>
        public tblNode GetSpecial(ObjectClass.Code objectClassCode)
        {
            Log.Trace("{ObjectClassCode}", objectClassCode);

            if (!ObjectClass.IsSpecial((int)objectClassCode))
            {
                return null;
            }

            return objectRepository.GetSpecialObjectByClassId(objectClassCode);
        }

        public tblNode GetById(int personId, int objectId)
        {
            // Read access is judged against the person's user node as well as the person id, so
            // the user node is resolved first.
            var personNodeId = objectRepository.GetUserNodeIdByPersonId(personId);
            if (!objectRightService.CanNodePersonRead(personNodeId, personId, objectId))
            {
                throw new UnauthorizedObjectOperationException(Localization.DontHavePermissionToObject);
            }

            return objectRepository.GetById(objectId);
        }

        /// <summary>
        /// Returns the ids on the object's path after a CanObjectRead check on the object itself.
        /// </summary>
        public IEnumerable<int> GetNodePath(int personId, int objectId)
        {
            if (!objectRightService.HasUserObjectRight(personId, objectId, ObjectRight.Right.CanObjectRead))
            {
                throw new UnauthorizedObjectOperationException(Localization.DontHavePermissionToObject);
            }

            return objectRepository.GetNodePath(objectId);
        }
        /// <summary>
        /// Returns the imported-objects folder of the given type and creates it when none is found.
        /// The folder type picks both the template class and the icon.
        /// </summary>
        public int FindOrCreateImportedObjectsFolder(ObjectClass.ImportedObjectsFolderType folderType, string folderName)
        {
            Log.Trace("{FolderName}", folderName);

            // Get Imported folder from database.
            int folderId = objectRepository.GetImportedObjectsFolder(folderType)?.intNodeId ?? 0;

            // If does not exist, or have been removed, create new Imported folder from template.
            if (folderId == 0)
            {
                // Insert new Imported folder according to folder type.
                int importedTemplateObjectId = folderType == ObjectClass.ImportedObjectsFolderType.ImportedEntraIdObjects ? (int) ObjectClass.Code.SpecObjImportedEntraID : (int) ObjectClass.Code.SpecObjImported;

                // The folder is created from the template class, and its icon is then set on the
                // new node. The two values stay paired by folder type.
                folderId = objectRepository.CreateFromTemplate(importedTemplateObjectId, folderName);

                // Update Imported folder icon.
                int iconId = folderType == ObjectClass.ImportedObjectsFolderType.ImportedEntraIdObjects ? (int) ObjectGraphics.TypeIds.TemplateOrgUnitEntraIdSpecial : (int) ObjectGraphics.TypeIds.TemplateImportedOu;
                objectRepository.UpdateIconOnImportedObjectsFolder(folderId, iconId);
            }

            return folderId;
        }

        /// <summary>
        /// Resolves where an imported user goes. It uses the organizational-structure chain when
        /// the tenant's pattern is usable and the user's properties cover every level; otherwise it
        /// uses the common Entra ID imported folder. organizationProperties comes back listing the
        /// kinds that were missing.
        /// </summary>
        public int FindOrCreateOrganizationStructureDestination(string nodePath, IDictionary<KindCode, object> properties, bool isCreateEvent, ref string organizationProperties)
        {
            Log.Trace("{NodePath} {IsCreateEvent} {OrganizationProperties}", nodePath, isCreateEvent, organizationProperties);

            // The pattern is an ordered list of class ids, from the top of the structure
            // downwards, that defines the organizational template.
            var organizationalStructureClassIdPattern = objectRepository.GetOrganizationalStructureClassIdPattern();

            // If no organization template is defined, the user objects are imported into the common imported folder.
            if (organizationalStructureClassIdPattern.Count <= 2)
            {
                // Patterns of two entries or fewer are treated as having no organization template.
                tenantLogService.GetDiagnosticsLogger().Warn("Organization template definition not found. Users are imported into common folder.");
                return FindOrCreateImportedObjectsFolder(ObjectClass.ImportedObjectsFolderType.ImportedEntraIdObjects, Localization.ImportedFromMicrosoftEntraIDFolderName);
            }

            // The support check runs first. With the || operator, an unsupported pattern
            // short-circuits and organizationProperties stays as passed in; only the completeness
            // check overwrites it.
            if (!HasSupportedObjectTypes(organizationalStructureClassIdPattern) || (!HasCompleteStructureData(organizationalStructureClassIdPattern, properties, isCreateEvent, ref organizationProperties)))
            {
                return FindOrCreateImportedObjectsFolder(ObjectClass.ImportedObjectsFolderType.ImportedEntraIdObjects, Localization.ImportedFromMicrosoftEntraIDFolderName);
            }

            return CreateOrFindOrganizationStructure(nodePath, organizationalStructureClassIdPattern, properties);
        }

        /// <summary>
        /// Returns false at the first class, apart from Employee, Group and User, that has no entry
        /// in classKindMapping, and logs that class code.
        /// </summary>
        private bool HasSupportedObjectTypes(List<int> organizationalStructureClassIdPattern)
        {
            foreach (var item in FilterExcludedClassIdItems(organizationalStructureClassIdPattern))
            {                       
                if (!classKindMapping.TryGetValue((ClassCode)item, out var kindCode))
                {
                    tenantLogService.GetDiagnosticsLogger().Warn($"Organization template contains unsupported object type. ClassCode: {item}. Users are imported into common folder.");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Requires a property for every mapped level of the pattern. It keeps checking after the
        /// first gap so that every missing kind is listed.
        /// </summary>
        private bool HasCompleteStructureData(List<int> organizationalStructureClassIdPattern, IDictionary<KindCode, object> properties, bool isCreateEvent, ref string organizationProperties)
        {
            Log.Trace("{IsCreateEvent} {OrganizationProperties}", isCreateEvent, organizationProperties);

            bool result = true;
            // The ref string is always reset, so it only ever describes gaps found in this call.
            organizationProperties = string.Empty;
            // If the user properties should be used for organizational structure to create and properties contain no value, the user is imported
            // to the folder Imported from Entra ID, on create and update events alike.
            foreach (var item in FilterExcludedClassIdItems(organizationalStructureClassIdPattern))
            {
                // Only the key is tested, so a property that is present with a null value counts
                // as defined here.
                if (!properties.ContainsKey(classKindMapping[(ClassCode)item]))
                {
                    result = false;
                    // Each gap adds its kind name, so missing Department and City give
                    // "Department:<not defined>; City:<not defined>; ".
                    organizationProperties += classKindMapping[(ClassCode)item].ToString() + ":<not defined>; ";
                }
            }
            return result;
        }

        /// <summary>
        /// Employee, Group and User are leaf-level classes in the pattern and are dropped from
        /// every structure walk, so only the organizational levels are checked and created.
        /// </summary>
        private IEnumerable<int> FilterExcludedClassIdItems(List<int> organizationalStructureClassIdPattern)
        {
            return organizationalStructureClassIdPattern.Where(x => !(x == (int)ClassCode.Employee || x == (int)ClassCode.Group || x == (int)ClassCode.User));
        }

        /// <summary>
        /// Walks the filtered pattern from top to bottom. At each level it finds or creates the
        /// entity named by the matching user property, under the entity found one level higher, and
        /// builds a slash-joined name path as it goes.
        /// </summary>
        private int CreateOrFindOrganizationStructure(string nodePath, List<int> orgObjectClassIds, IDictionary<KindCode, object> properties)
        {
            Log.Trace("{NodePath}", nodePath);

            var organizationalEntity = new KeyValuePair<int, string>();
            // A parentId of 0 means the first level is looked up at the top of the structure.
            // After each level it becomes that level's entity id.
            int parentId = 0;
            string compareData = string.Empty;
            foreach (var item in FilterExcludedClassIdItems(orgObjectClassIds))
            {
                string organizationalEntityValue = string.Empty;
                // Within this class, the walk is only reached after HasSupportedObjectTypes and
                // HasCompleteStructureData have passed, so every filtered class is mapped and its
                // property is present.
                if (classKindMapping.TryGetValue((ClassCode)item, out var kindCode))
                {
                    organizationalEntityValue = properties[kindCode].ToString();
                }
                else
                {
                    organizationalEntityValue = null;
                }

                if (classKindMapping.ContainsKey((ClassCode)item))
                {
                    // The lookup comes first so repeated imports reuse an existing entity.
                    // Creation happens only when the lookup returns key 0.
                    organizationalEntity = objectRepository.GetOrganizationalStructureEntity((ClassCode)item, organizationalEntityValue, parentId);
                    if (organizationalEntity.Key == 0)
                    {
                        organizationalEntity = objectRepository.CreateOrganizationalStructureEntity((ClassCode)item, organizationalEntityValue, parentId);
                    }
                }

                parentId = organizationalEntity.Key;
                // The first value is taken as is, and later ones are prefixed with "/". Entities
                // returned as "North" and then "Sales" give compareData "North/Sales".
                compareData += (string.IsNullOrEmpty(compareData) ? organizationalEntity.Value : "/" + organizationalEntity.Value);
            }
            if (string.IsNullOrEmpty(nodePath))
            {
                // Use path constructed from the newly created or obtained properties.
                return organizationalEntity.Key;
            }
            else
            {
                // The comparison is ordinal and case-sensitive, so "North/Sales" and "north/sales"
                // count as different.
                if (!string.Equals(nodePath, compareData))
                {
                    // The node path is composed of a formatted chain of Organization / Department / Country / City / Street names
                    // for which a user creates/retrieves objects. If the resolved path differs from the node path,
                    // the object resolved from the obtained values is returned.
                    return organizationalEntity.Key;
                }
            }
            // Reached only when nodePath equals the resolved path exactly. A result of 0 tells the
            // caller that no different destination was resolved.
            return 0;
        }

        /// <summary>
        /// Checks that the object exists before asking the repository for the nearest ancestor of
        /// the given type. Ids of zero or below are rejected without a query.
        /// </summary>
        public int ClosestParentOfType(int objectId, int parentObjectTypeId)
        {
            Log.Trace("{ObjectId} {ParentObjectTypeId}", objectId, parentObjectTypeId);

            if (objectId <= 0)
            {
                throw new ArgumentException(Localization.ObjectDoesNotExist);
            }

            var ownerObject = objectRepository.GetById(objectId);
            if (ownerObject == null)
            {
                throw new ArgumentException(Localization.ObjectDoesNotExist);
            }

            return objectRepository.ClosestParentOfType(objectId, parentObjectTypeId);
        }

        /// <summary>
        /// Same validation as ClosestParentOfType: non-positive and unknown ids both throw
        /// ArgumentException before the ancestry query runs.
        /// </summary>
        public bool IsDescendantOf(int objectId, int objectClassId)
        {
            Log.Trace("{ObjectId} {ObjectClassId}", objectId, objectClassId);

            if (objectId <= 0)
            {
                throw new ArgumentException(Localization.ObjectDoesNotExist);
            }

            var ownerObject = objectRepository.GetById(objectId);
            if (ownerObject == null)
            {
                throw new ArgumentException(Localization.ObjectDoesNotExist);
            }

            return objectRepository.IsDescendantOf(objectId, objectClassId);
        }

        /// <summary>
        /// Sends the ids to the repository in pages of 1000 and concatenates the results in page
        /// order, so a large input never goes out as one query.
        /// </summary>
        public IEnumerable<int> FilterDescendantsOf(IEnumerable<int> objectIds, int parentClassId)
        {
            Log.Trace("{ParentClassId}", parentClassId);

            List<int> descendantObjects = new List<int>();
            foreach (int[] objectIdPage in objectIds.Chunk(1000))
            {
                descendantObjects.AddRange(objectRepository.FilterDescendantsOf(objectIdPage, parentClassId));
            }

            return descendantObjects;
        }

        /// <summary>
        /// For direct calling, callCustomAction = true, must be only parameter. The second parameter is internal.
        /// </summary>
        public void Move(IEnumerable<int> objectIds, int destinationObjectId, bool forceCheck, bool callCustomAction = true)
        {
            // Public move with pre-checks. It stops at once for responsible users or licensed
            // organizations moving into the organization, whatever forceCheck says. It also
            // gathers softer warnings that need confirmation before MoveCommonPart runs.
            Log.Trace("{DestinationObjectId} {ForceCheck} {CallCustomAction}", destinationObjectId, forceCheck, callCustomAction);

            // Moves into the organization subtree get the strictest checks here, and
            // MoveCommonPart later applies licence release and rule removal to them.
            bool isDestInOrganization = objectRepository.IsDescendantOf(destinationObjectId, (int)Code.SpecObjOrganisation);
            if (isDestInOrganization)
            {
                // Only independent objects are checked, and the first one that is responsible or
                // used on a licence throws with its name. Any later offenders are not reported in
                // the same call.
                var blockingObjects = objectRepository.GetIndependentObjects(string.Join(",", objectIds));
                foreach (var obj in blockingObjects)
                {
                    if (obj.IsResponsible)
                    {
                        throw new InvalidBulkMoveException(string.Format(Localization.UserCannotBeDeletedBecauseOfResponsibilitySpecific, obj.Name));
                    }
                    if (obj.IsUsedOnLicense)
                    {
                        throw new InvalidBulkMoveException(string.Format(Localization.OrganizationCannotBeDeletedBacauseOfLicenseSpecific, obj.Name));
                    }
                }
            }
            var checkList = new List<string>();

            bool respLost = false;
            // Queries in chunks of 2000 ids and stops querying once a chunk reports lost
            // responsibility. One hit is enough to add the warning.
            foreach (var objectIdsChunk in objectIds.Chunk(2000))
            {
                if (!respLost)
                {
                    respLost = objectRepository.LooseResponsibilityWhenMoving(objectIdsChunk, destinationObjectId);
                }
            }

            if (!forceCheck & respLost)
            {
                checkList.Add(Localization.EmptyingUserResponsibility);
            }

            if (!forceCheck && (!string.IsNullOrEmpty(objectRepository.MovingPCWithOrgLicToAnotherOrgName(string.Join(",", objectIds), destinationObjectId))))
            {
                checkList.Add(Localization.MovingComputerWithLicenseToAnotherOrganization);
            }

            if (!forceCheck && isDestInOrganization && objectRuleService.IsObjectUsedInRule(string.Join(",", objectIds)))
            {
                checkList.Add(Localization.MovedObjectsUsedInObjectRules);
            }

            // All warnings go into one exception that ends with the continue prompt. Nothing has
            // been moved at this point, and only a call with forceCheck true skips these warnings.
            if (checkList.Count != 0)
            {
                throw new InvalidOperationException(string.Join("\r\n", checkList) + "\r\n" + Localization.DoYouWantToContinue);
            }

            MoveCommonPart(objectIds, destinationObjectId, callCustomAction);
        }
        /// <summary>
        /// Does the actual move and is shared by Move and by Remove, which uses it to move objects
        /// into the recycle bin. Custom-app validation runs first, then the chunked bulk move and
        /// the cleanup run in one transaction, and events and exceptions follow after the commit.
        /// </summary>
        private void MoveCommonPart(IEnumerable<int> objectIds, int destinationObjectId, bool callCustomAction = true)
        {
            Log.Trace("{DestinationObjectId} {CallCustomAction}", destinationObjectId, callCustomAction);

            bool isDestInOrganization = objectRepository.IsDescendantOf(destinationObjectId, (int)Code.SpecObjOrganisation);
            bool searchDestInWarehouse = objectRepository.IsDescendantOf(destinationObjectId, (int)Code.SpecObjWarehouse);

            AssetAutoAction.AutoActionTypes autoActionsFlags = AssetAutoAction.AutoActionTypes.ObjectMoving | AssetAutoAction.AutoActionTypes.ObjectMoved;

            var idsToIgnoreEvents = new HashSet<int>();

            // Only independent ids are moved, so the list used below may differ from what the
            // caller passed.
            objectIds = objectRepository.GetIndependentObjectIds(string.Join(",", objectIds));

            var customAppCalled = false;
            // The custom interface is queried only when the caller allows custom actions. With
            // callCustomAction false, neither OnObjectMoving nor OnObjectMoved is called.
            if (autoActionsFlags != AssetAutoAction.AutoActionTypes.None && callCustomAction == true)
            {
                customAppCalled = objectAutoActionService.IsInterfaceActivated("IObjectMoveAutoAction");
            }


            var validationErrors = new List<Common.Model.CustomApps.ObjectMoveResult>();
            var remainingObjectIds = objectIds.ToList();
            if (customAppCalled && autoActionsFlags.HasFlag(AssetAutoAction.AutoActionTypes.ObjectMoving))
            {
                // Call validation of action if it's needed to show moving of each Asset separately.
                foreach (var objectId in objectIds)
                {
                    // An object the custom app rejects is dropped from the move and added to
                    // idsToIgnoreEvents. The other objects still move, and the first rejection
                    // message is thrown at the end.
                    var result = objectAutoActionService.OnObjectMoving(objectId, destinationObjectId, currentPersonService.Get().iPersonId);
                    if (!result.Success)
                    {
                        validationErrors.Add(result);
                        remainingObjectIds.Remove(objectId);
                        idsToIgnoreEvents.Add(objectId);
                    }
                }
                objectIds = remainingObjectIds;
            }

            // BulkMove query can't process more objects at once, so they are split in groups defined in setting for further processing in transaction.
            var moveBulkChunkSize = propertyRepository.AM_BulkMoveNodesCnt.Value > 0
                ? propertyRepository.AM_BulkMoveNodesCnt.Value
                : 1;
            var splitObjectIds = new List<List<int>>();
            // Cuts the ids into lists of at most the chunk size. Five ids with size 2 give [a,b],
            // [c,d] and [e].
            for (int i = 0; i < objectIds.Count(); i += moveBulkChunkSize)
            {
                splitObjectIds.Add(objectIds.Skip(i).Take(moveBulkChunkSize).ToList());
            }

            // Get objects parents for later use in licensing handling and when moving.
            var objectParents = new List<tblNodeParent>();
            foreach (var oidChunk in objectIds.Chunk(1000))
            {
                objectParents.AddRange(objectRepository.GetParents(oidChunk));
            }

            DateTime timeModified = DateTime.UtcNow;

            //get responsible users for each moving asset
            IEnumerable<ResponsibleUserModel> responsibleUsersOriginal = objectPropertyService.GetResponsibleUsers(objectIds);

            ObjectsBulkMoveResult errors = ObjectsBulkMoveResult.Ok;
            using (var scope = dbContext.GetScope())
            {
                scope.BeginTransaction();
                foreach (var objectIdsList in splitObjectIds)
                {
                    var objectIdsString = string.Join(",", objectIdsList);
                    var movedBy = currentPersonService.Get().iPersonId;
                    // The result flags from each chunk are OR-ed together, so a problem in any
                    // chunk shows up in the final report. A destination of 0 is sent as null.
                    errors |= objectRepository.MoveBulk(objectIdsString, destinationObjectId != 0 ? destinationObjectId : (int?)null, movedBy, timeModified);

                    // A move into the organization or the warehouse releases software licences
                    // (when that module is active), uninstalls software from child computers and
                    // cancels detection requests and actions for the chunk.
                    if (isDestInOrganization | searchDestInWarehouse)
                    {
                        // The computer was moved to another OU/organization or to Warehouse -> remove all detection requests, detection actions.
                        if (activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.SoftwareLicensing))
                        {
                            licenseService.SetContextInfo(movedBy);
                            licenseService.ReleaseAllObject(objectIdsString);
                            licenseService.InvalidateAllObjectOem(objectIdsString, movedBy, timeModified);
                        }

                        objectRepository.UninstallSWFromAllChildrenComputers(objectIdsString, movedBy, timeModified);
                        objectRepository.CancelDetectionRequests(objectIdsString, timeModified);
                        objectRepository.RemoveDetectionActions(objectIdsString);
                    }

                    if (isDestInOrganization)
                    {
                        objectRuleService.RemoveObjectsFromRules(objectIdsList);
                    }
                }
                // The commit comes before any exception below is thrown, so objects that moved
                // stay moved even when the call then reports failures.
                scope.CommitTransaction();
            }
            objectPropertyService.CheckForAssignedAndReturnedAsset(responsibleUsersOriginal, currentPersonService.Get().iPersonId);

            var objectParents2 = new List<tblNodeParent>();
            foreach (var oidChunk in objectIds.Chunk(1000))
            {
                objectParents2.AddRange(objectRepository.GetParents(oidChunk));
            }
            // Any id whose parent row after the move is not the destination is added to
            // idsToIgnoreEvents, so objects the bulk move left in place raise no events and are
            // reported as failed.
            foreach (var parent in objectParents2)
            {
                if (parent.lintParentNodeId != destinationObjectId)
                {
                    idsToIgnoreEvents.Add(parent.lintNodeId);
                }
            }

            foreach (var objectId in objectIds)
            {
                // Uses the parent read before the move. First() throws if an id has no parent row.
                var parentId = objectParents.First(obj => obj.lintNodeId == objectId).lintParentNodeId;
                // Events are raised when the old parent differs from the destination. Objects
                // that MoveBulk did not move are skipped.
                if (parentId != destinationObjectId && !idsToIgnoreEvents.Contains(objectId))
                {
                    if (customAppCalled && autoActionsFlags.HasFlag(AssetAutoAction.AutoActionTypes.ObjectMoved))
                    {
                        // The object has been moved from its parent object to a different one
                        objectAutoActionService.OnObjectMoved(objectId, parentId, currentPersonService.Get().iPersonId);
                    }

                    webhookService.WhenObjectMoved(objectId, parentId);
                }
            }

            // Throw move exception with info about failed objectIds with validation error message.
            if (validationErrors.Any())
            {
                throw new ObjectMoveAutoActionException(validationErrors.First().Message)
                {
                    FailedObjectIds = idsToIgnoreEvents
                };
            }

            var messages = new List<string>();

            if (errors == ObjectsBulkMoveResult.Ok)
            {
                return;
            }

            tblNode objectBeingMoved = null;
            // A single object is loaded only to name it in the more specific InvalidMoveException
            // messages below.
            if (objectIds.Count() == 1)
            {
                objectBeingMoved = objectRepository.GetById(objectIds.First()) ?? throw new ArgumentException(Localization.ObjectDoesNotExist);
            }

            // NoRights ends the call with its own message, and any other flags are not reported.
            if (errors.HasFlag(ObjectsBulkMoveResult.NoRights))
            {
                throw new InvalidBulkMoveException(Localization.ObjectsCannotBeMovedBecauseOfPermission)
                {
                    FailedObjectIds = idsToIgnoreEvents
                };
            }

            if (errors.HasFlag(ObjectsBulkMoveResult.SomeRightsMissing))
            {
                messages.Add(Localization.ObjectsCannotBeMovedReasonPermission);
            }

            if (errors.HasFlag(ObjectsBulkMoveResult.ObjectNotMovable))
            {
                messages.Add(Localization.ObjectsCannotBeMovedReasonUntransferable);
            }

            if (errors.HasFlag(ObjectsBulkMoveResult.IsTargetObject))
            {
                messages.Add(Localization.ObjectsCannotBeMovedReasonTargetObject);
            }

            if (errors.HasFlag(ObjectsBulkMoveResult.TargetObjectIsChildObjectOfTransferred))
            {
                //for move, we should be moving one object so the if-else should not even happen
                if (objectBeingMoved != null)
                {
                    throw new InvalidMoveException(string.Format(Localization.ObjectCannotBeMoveToItself, objectBeingMoved.txtName))
                    {
                        FailedObjectIds = idsToIgnoreEvents
                    };
                }
                else
                {
                    messages.Add(Localization.ObjectsCannotBeMovedReasonChildObject);
                }
            }

            if (errors.HasFlag(ObjectsBulkMoveResult.AlreadyInTarget))
            {
                //for move, we should be moving one object so the if-else should not even happen
                if (objectBeingMoved != null)
                {
                    throw new InvalidMoveException(string.Format(Localization.ObjectIsAlreadyChildOfDestinationObject, objectBeingMoved.txtName))
                    {
                        FailedObjectIds = idsToIgnoreEvents
                    };
                }
                else
                {
                    messages.Add(Localization.ObjectsCannotBeMovedReasonAlreadyMoved);
                }
            }
            // Each flag found adds one reason line under the common heading. The exception is
            // thrown only when at least one reason was added.
            var message = Localization.SomeObjectWereNotTransferred + "\r\n" + string.Join("\r\n", messages);
            if (messages.Any())
            {
                throw new InvalidBulkMoveException(message)
                {
                    FailedObjectIds = idsToIgnoreEvents
                };
            }
        }

        /// <summary>
        /// Splits the independent objects, leaving out the Organization special object. Objects
        /// already in the bin are deleted for good unless they are responsible or licensed,
        /// templates go through per-template deletion, and all others are moved to the bin.
        /// Problems are collected into messages and thrown at the end.
        /// </summary>
        public void Remove(IEnumerable<int> objectIds, bool forceCheck = false, bool callCustomAction = true)
        {
            Log.Trace("{ForceCheck} {CallCustomAction}", forceCheck, callCustomAction);

            var idsCsv = string.Join(",", objectIds);
            // The Organization special object is filtered out, so asking to remove it does nothing
            // and adds no message.
            var independent = objectRepository.GetIndependentObjects(idsCsv).Where(obj => obj.ClassId != (int)Code.SpecObjOrganisation);

            var objectIdsForMoving = new List<int>();
            var objectIdsForRemoving = new List<int>();
            var objectTemplates = new List<int>();
            var removedTemplates = new List<int>();
            var messages = new List<string>();

            //split object to be moved/removed/continue considering dependencies
            foreach (var obj in independent)
            {
                if (obj.IsInTrash)
                {
                    //try to remove instead of moving
                    if (obj.IsResponsible)
                    {
                        messages.Add(Localization.UserCannotBeDeletedBecauseOfResponsibility);
                    }
                    else if (obj.IsUsedOnLicense)
                    {
                        messages.Add(Localization.OrganizationCannotBeDeletedBacauseOfLicense);
                    }
                    else
                    {
                        objectIdsForRemoving.Add(obj.ObjectId);
                    }
                }
                else
                {
                    if (obj.IsTemplate)
                    {
                        objectTemplates.Add(obj.ObjectId);
                    }
                    else
                    {
                        objectIdsForMoving.Add(obj.ObjectId);
                    }

                }
            }

            if (objectIdsForMoving.Count != 0)
            {
                var trash = GetSpecial(Code.SpecObjTrash);
                // Objects are moved to the bin through MoveCommonPart, skipping Move's
                // confirmation checks, so forceCheck does not affect this step.
                MoveCommonPart(objectIdsForMoving, trash.intNodeId, callCustomAction);
            }

            if (objectIdsForRemoving.Count != 0)
            {
                // A SqlException during the permanent delete rolls back this transaction and
                // becomes a message. The template loop still runs afterwards.
                try
                {
                    using (var scope = dbContext.GetScope())
                    {
                        scope.BeginTransaction();
                        // With the licensing module active, the licensing context is set to the
                        // current person before the delete.
                        if (activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.SoftwareLicensing))
                        {
                            licenseService.SetContextInfo(currentPersonService.Get().iPersonId);
                        }
                        // With forceCheck, rule references are removed first. Either way, rule log
                        // references are cleared before the delete.
                        if (forceCheck)
                        {
                            objectRuleService.RemoveObjectsFromRules(objectIdsForRemoving);
                        }
                        objectRuleRepository.ClearObjectRuleLogReferences(objectIdsForRemoving);
                        objectRepository.Delete(string.Join(",", objectIdsForRemoving), false);
                        scope.CommitTransaction();
                    }
                }
                catch (SqlException ex)
                {
                    messages.Add(ex.Message);
                }

            }

            if (objectTemplates.Any())
            {
                // Each template gets its own transaction, so one failed template does not undo
                // templates already removed.
                foreach(var objectTemplate in objectTemplates)
                {
                    try
                    {
                        using (var scope = dbContext.GetScope())
                        {
                            scope.BeginTransaction();
                            if (activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.SoftwareLicensing))
                            {
                                licenseService.SetContextInfo(currentPersonService.Get().iPersonId);
                            }
                            var template = objectRepository.GetById(objectTemplate);
                            // A template without a class is committed and skipped. It is never
                            // added to removedTemplates, so it is reported as failed if the call
                            // ends with messages.
                            if (template.lintClassId == null)
                            {
                                scope.CommitTransaction();
                                continue;
                            }
                            var defaultTemplateId = objectTypeService.GetDefaultTemplateId(template.lintClassId.Value);
                            var occurencesExcludingThis = objectRepository.GetObjectTypeOccurence(objectTemplate, template.lintClassId.Value, objectIds, true);
                            var occurencesTotal = objectRepository.GetObjectTypeOccurence(objectTemplate, template.lintClassId.Value, Enumerable.Empty<int>(), false);
                            // Class ids below 5000 count as physical here. This changes both the
                            // occurrence rule below and whether the object type is removed later.
                            bool isPhysical = template.lintClassId < 5000;
                            // A physical class is blocked when occurencesExcludingThis is 0. A
                            // non-physical class is blocked only when occurencesTotal is above 0
                            // and occurencesExcludingThis is 0. For example, a non-physical class
                            // with total 3 and excluding 0 is skipped with a warning, while one
                            // with total 0 and excluding 0 goes on to be deleted.
                            if (((occurencesExcludingThis == 0) && isPhysical) || (!isPhysical && (occurencesTotal > 0) && (occurencesExcludingThis == 0)))
                            {
                                // The warning is added only once, however many templates hit it;
                                // the comparison ignores case.
                                if(!messages.Contains(Localization.DeleteObjectTemplatesOccurencesWarning, StringComparer.OrdinalIgnoreCase))
                                {
                                    messages.Add(Localization.DeleteObjectTemplatesOccurencesWarning);
                                }
                                scope.CommitTransaction();
                                continue;
                            }
                            
                            // Removing the class's default template moves the default to the next
                            // template, or clears it when there is none, before the template row
                            // is deleted.
                            if (objectTemplate == defaultTemplateId)
                            {
                                var nextDefaultObjectTemplateId = objectTypeService.GetNextDefaultTemplateIdForClass(template.lintClassId.Value);
                                if (nextDefaultObjectTemplateId.HasValue)
                                {
                                    objectTypeService.SetDefaultTemplateId(template.lintClassId.Value, nextDefaultObjectTemplateId);
                                }
                                else
                                {
                                    objectTypeService.SetDefaultTemplateId(template.lintClassId.Value, null);
                                }
                            }                     
                            objectRepository.Delete(objectTemplate.ToString(), false);
                            
                            // After the delete, a non-physical class with no occurrences left has
                            // its object type removed in the same transaction.
                            if( objectRepository.GetObjectTypeOccurence(objectTemplate, template.lintClassId.Value, Enumerable.Empty<int>(), true) == 0)
                            {
                                if (template.lintClassId.HasValue && !isPhysical)
                                {
                                    objectRepository.RemoveObjectType(template.lintClassId.Value);
                                }
                            }
                            scope.CommitTransaction();

                            removedTemplates.Add(objectTemplate);
                        }
                    }
                    catch (SqlException)
                    {
                        if (!messages.Contains(Localization.DeleteObjectTemplatesOccurencesWarning, StringComparer.OrdinalIgnoreCase))
                        {
                            messages.Add(Localization.DeleteObjectTemplatesOccurencesWarning);
                        }

                    }
                }
                // Inside the template branch, any message, including ones from the earlier trash
                // steps, is thrown as InvalidBulkDeleteException listing the templates that were
                // not removed.
                if (messages.Any())
                {
                    throw new InvalidBulkDeleteException(string.Join("\r\n", messages))
                    {
                        FailedObjectIds = objectTemplates.Except(removedTemplates)
                    };
                }
            }

            // Reached only when no templates were involved. Collected messages are then thrown as
            // a plain InvalidOperationException.
            if (messages.Any())
            {
                throw new InvalidOperationException(string.Join("\r\n", messages));
            }
        }

        public bool IsComputer(int objectId)
        {
            Log.Trace("{ObjectId}", objectId);

            return objectRepository.IsComputer(objectId);
        }

        public bool IsInWarehouse(int objectId)
        {
            Log.Trace("{ObjectId}", objectId);

            return objectRepository.IsInWarehouse(objectId);
        }

        /// <summary>
        /// Puts replaceWithId in the place of each listed object. The first parent gets the
        /// replacement object itself, each further parent gets a new copy made from it, and
        /// relations are copied from the originals. Returns false if any relation copy failed.
        /// </summary>
        public bool Replace(IEnumerable<int> toReplaceIds, int replaceWithId, int? moveOriginToId, int personId)
        {
            if (toReplaceIds is null)
            {
                throw new ArgumentNullException(nameof(toReplaceIds), $"Parameter '{nameof(toReplaceIds)}' cannot be null.");
            }
            List<int> toReplaceIdsList = toReplaceIds.ToList();

            Log.Trace("{ToReplaceIds} {ReplaceWithId} {MoveOriginToId} {PersonId}", string.Join(",", toReplaceIdsList), replaceWithId, moveOriginToId, personId);

            if (objectRepository.GetById(replaceWithId) == null)
            {
                throw new ArgumentException(Localization.ObjectDoesNotExist);
            }

            // Only read rights are checked, on the replacement and then on each original. The
            // first missing object or right throws before anything changes.
            if (!objectRightService.HasUserObjectRight(personId, replaceWithId, ObjectRight.Right.CanObjectRead))
            {
                throw new UnauthorizedObjectOperationException(Localization.DontHavePermissionToObject);
            }

            foreach (var objectId in toReplaceIdsList)
            {
                if (objectRepository.GetById(objectId) == null)
                {
                    throw new ArgumentException(Localization.ObjectDoesNotExist);
                }

                if (!objectRightService.HasUserObjectRight(personId, objectId, ObjectRight.Right.CanObjectRead))
                {
                    throw new UnauthorizedObjectOperationException(Localization.DontHavePermissionToObject);
                }
            }

            // Groups the originals by parent. Originals 10 and 11 under parent 1 and 12 under
            // parent 2 give {1: [10, 11], 2: [12]}.
            var originObjectParentsById = objectRepository.GetParents(toReplaceIdsList).GroupBy(p => p.lintParentNodeId).ToDictionary(g => g.Key, g => g.Select(x => x.lintNodeId).ToList());

            bool isReplacementCreated = false;
            int newObjectId = replaceWithId;
            bool allRelationsCopied = true;
            // Key... new replacement object used in relation, Value... replaced original objects. Used for later history logging.
            Dictionary<int, List<int>> idsReplacedByOriginal = new ();
            foreach (var destinationId in originObjectParentsById.Keys)
            {
                if (isReplacementCreated)
                {
                    // For every parent after the first, a new object is made with the 5-argument
                    // Create, using the replacement as the template.
                    newObjectId = Create(personId, replaceWithId, destinationId, null, false);
                }
                else
                {
                    //move replaceWith object to first parent (in cases when template is located in templates)
                    try
                    {
                        // The replacement itself goes to the first parent. If it cannot be moved,
                        // it stays where it is but still counts as placed, and later parents get
                        // copies.
                        Move(new[] { newObjectId }, destinationId, false);
                    }
                    catch (Exception ex) when (ex is InvalidOperationException || ex is InvalidMoveException || ex is InvalidBulkMoveException)
                    {
                        //do not move
                    }
                    isReplacementCreated = true;
                }

                foreach (int toReplaceId in originObjectParentsById[destinationId])
                {
                    // Relations of each original under this parent are copied onto the replacement
                    // used here. A false return is remembered, and the loop keeps going.
                    if (!objectRelationService.Copy(toReplaceId, new[] { newObjectId }, personId, true))
                    {
                        allRelationsCopied = false;
                    }
                }
                // Records which originals each replacement stands in for, so LogReplacement can
                // write both sides of the history.
                idsReplacedByOriginal[newObjectId] = originObjectParentsById[destinationId].ToList();
            }

            // moveOriginToId is checked only after the replacements and relation copies are done.
            // A bad target throws at this point, but the earlier changes have already been made.
            if (moveOriginToId.HasValue)
            {
                if (objectRepository.GetById(moveOriginToId.Value) == null)
                {
                    throw new ArgumentException(Localization.ObjectDoesNotExist);
                }

                if (!objectRightService.HasUserObjectRight(personId, moveOriginToId.Value, ObjectRight.Right.CanObjectRead))
                {
                    throw new UnauthorizedObjectOperationException(Localization.DontHavePermissionToObject);
                }

                foreach (var objectId in originObjectParentsById.Values.SelectMany(v => v))
                {
                    try
                    {
                        // Each original is moved on its own. Originals that cannot be moved stay
                        // in place and the loop goes on.
                        Move(new[] { objectId }, moveOriginToId.Value, false);
                    }
                    catch (Exception ex) when (ex is InvalidOperationException || ex is InvalidMoveException || ex is InvalidBulkMoveException)
                    {
                        //do not move
                    }
                }
            }


            LogReplacement(idsReplacedByOriginal.ToDictionary(kvp => kvp.Key, kvp => kvp.Value as IEnumerable<int>), personId);

            return allRelationsCopied;
        }

        /// <summary>
        /// Writes a pair of history entries for each original and its replacement, one on each
        /// object, each naming the other by path and name.
        /// </summary>
        public void LogReplacement(Dictionary<int, IEnumerable<int>> idsReplacedBy, int personId)
        {
            foreach (var replacementObjectId in idsReplacedBy.Keys)
            {
                // The replacement is loaded once per key and reused for every original it
                // replaced.
                var replacementObject = objectRepository.GetById(replacementObjectId);
                foreach (var objectId in idsReplacedBy[replacementObjectId])
                {
                    var objectNode = objectRepository.GetById(objectId);
                    var objectHistory = new ObjectHistoryModel()
                    {
                        ObjectId = replacementObjectId,
                        PersonId = personId,
                        Flags = 3334,//ObjectReplaced
                        OpObjectId = objectId,
                        OpObjectName = objectNode.txtPath + "/" + objectNode.txtName
                    };
                    objectRepository.AddHistory(objectHistory);

                    objectHistory = new ObjectHistoryModel()
                    {
                        ObjectId = objectId,
                        PersonId = personId,
                        Flags = 3333,//ObjectWasReplaced
                        OpObjectId = replacementObjectId,
                        OpObjectName = replacementObject.txtPath + "/" + replacementObject.txtName
                    };

                    objectRepository.AddHistory(objectHistory);
                }
            }
        }

        /// <summary>
        /// A null or blank id list returns an empty array without a query. Otherwise the
        /// comma-separated string goes straight to the repository.
        /// </summary>
        public IEnumerable<int> GetPersonalMonitors(string objectIds)
        {
            Log.Trace("{ObjectIds}", objectIds);
            if (string.IsNullOrWhiteSpace(objectIds)) return Array.Empty<int>();
            return objectRepository.GetPersonalMonitors(objectIds);
        }
    }
}

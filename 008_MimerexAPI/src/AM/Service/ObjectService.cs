/*
 * Creates, copies, moves, removes and replaces objects in a tree of tblNode rows, empties the
 * recycle bin, and finds or builds the organization folders that imported users are placed in. The
 * work itself is done by the injected repositories and services; this class sets the order of
 * those calls, checks rights and preconditions first, and turns repository results into
 * exceptions. Both Create overloads that take a template, and Copy, go through CopySingleObject
 * and then PostCreate, which must run after the node path exists. Move and Remove share
 * MoveCommonPart, which moves all chunks inside one transaction and fires callbacks and webhooks
 * after the commit. Flags such as forceCheck and rulesConfirmed let a caller repeat a call that
 * failed with a confirmation exception and get past that check.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.AM.Exceptions;
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Resources;
using Mimerex.Context.DB;
using Microsoft.Data.SqlClient;
using NLog;
using tblNode = Mimerex.API.Common.Model.Database.tblNode;
using ClassCode = Mimerex.API.Common.Model.Database.tblClass.ClassCode;
using KindCode = Mimerex.API.Common.Model.Database.tblKind.KindCode;
using RoleBehaviorId = Mimerex.API.Common.Model.Database.RoleBehavior.BehaviorId;
using ModuleId = Mimerex.Global.ModuleInfo.ModuleId;

namespace Mimerex.API.AM.Service
{
    // the static facade Mimerex.API.AM.ObjectRight stands nearer than the usings above
    using ObjectRight = Mimerex.API.AM.Model.ObjectRight;

    /// <summary>
    /// Keeps no per-call state in fields: besides the injected dependencies, its only field is the
    /// class-to-kind map used when building organization folders.
    /// </summary>
    internal class ObjectService
        : ServiceBase, IObjectService
    {
        #region private members

        /// <summary>
        /// Supplies the transaction scopes that EmptyRecycleBin, MoveCommonPart and Remove open
        /// around their deletions and moves.
        /// </summary>
        private readonly IDbContext dbContext;
        private readonly IPersonRepository personRepository;
        private readonly IObjectRepository objectRepository;
        private readonly IObjectPropertyRepository objectPropertyRepository;
        private readonly IObjectClassRepository objectClassRepository;
        private readonly IPersonRightsService personRightsService;
        private readonly ILicenseService licenseService;
        private readonly IObjectRightService objectRightService;
        private readonly IDetectionRepository detectionRepository;
        private readonly IObjectPropertyService objectPropertyService;
        private readonly IObjectAutoActionService objectAutoActionService;
        /// <summary>
        /// Supplies the acting person to MoveCommonPart and Remove, which take no personId
        /// parameter.
        /// </summary>
        private readonly ICurrentPersonService currentPersonService;
        /// <summary>
        /// Supplies AM_BulkMoveNodesCnt, the chunk size that MoveCommonPart uses for bulk moves.
        /// </summary>
        private readonly IPropertyRepository propertyRepository;
        private readonly IWebhookService webhookService;
        private readonly IObjectTypeService objectTypeService;
        /// <summary>
        /// Checked for the Software_Metering module before license calls during moves and
        /// deletions.
        /// </summary>
        private readonly IActivationKeyService activationKeyService;
        private readonly IDbRepository dbRepository;
        private readonly ITenantLogService tenantLogService;
        /// <summary>
        /// Checks whether objects are used in object rules and removes them from rules before they
        /// are moved into organization destinations or deleted.
        /// </summary>
        private readonly IObjectRulesService objectRuleService;
        /// <summary>
        /// Clears rule-log references to deleted objects, in the same transaction as the rule
        /// service call.
        /// </summary>
        private readonly IObjectRuleRepository objectRuleRepository;
        private readonly IObjectRelationService objectRelationService;
        /// <summary>
        /// Reports objects whose responsibility assignments would be lost, and clears those
        /// assignments when the caller passes forceCheck.
        /// </summary>
        private readonly IObjectResponsibilityGuardService objectResponsibilityGuardService;

        /// <summary>
        /// Maps each supported organization-structure class to the property kind whose value names
        /// an entity of that class. HasSupportedObjectTypes rejects a pattern that holds an
        /// unmapped class, and HasCompleteStructureData and CreateOrFindOrganizationStructure read
        /// kinds through this map. Example: a Country level is looked up by the value stored under
        /// KindCode.Country.
        /// </summary>
        private IDictionary<ClassCode, KindCode> classKindMapping = new Dictionary<ClassCode, KindCode>()
        {
            {ClassCode.Organization, KindCode.Company},
            {ClassCode.Department, KindCode.Department},
            {ClassCode.Country, KindCode.Country},
            {ClassCode.City, KindCode.City},
            {ClassCode.Street, KindCode.Street}
        };
        #endregion

        /// <summary>
        /// Only assigns the injected dependencies; no other setup happens.
        /// </summary>
        public ObjectService(IDbContext dbContext, IPersonRepository personRepository,
                             IObjectRepository objectRepository, IObjectPropertyRepository objectPropertyRepository,
                             IObjectClassRepository objectClassRepository, IPersonRightsService personRightsService,
                             ILicenseService licenseService, IObjectRightService objectRightService,
                             IDetectionRepository detectionRepository, IObjectPropertyService objectPropertyService,
                             IObjectAutoActionService objectAutoActionService, ICurrentPersonService currentPersonService,
                             IPropertyRepository propertyRepository, IWebhookService webhookService, IObjectTypeService objectTypeService,
                             IActivationKeyService activationKeyService, IDbRepository dbRepository, ITenantLogService tenantLogService,
                             IObjectRulesService objectRuleService, IObjectRuleRepository objectRuleRepository,
                             IObjectRelationService objectRelationService, IObjectResponsibilityGuardService objectResponsibilityGuardService)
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
            this.objectResponsibilityGuardService = objectResponsibilityGuardService;
        }

        #region public implementation

        /// <summary>
        /// Creates a bare object of a class rather than copying a template object. With
        /// validateParams false, the caller must make sure the class, parent, creator and
        /// computer-set ids exist. A null name becomes an empty display name. The id returned is
        /// the one CreateFromTemplate gives back.
        /// </summary>
        public int Create(int objectClass, string name, int? parentObjectId, int? creatorPersonId = null, bool validateParams = true, bool skipGenerateFromSequence = false, int? computerSetId = null, DateTime? created = null)
        {
            if (validateParams)
            {
                if (objectClassRepository.GetById(objectClass) == null)
                    throw new ArgumentException(Localization.ObjectClassDoesNotExist);

                // The test (parentObjectId ?? 0) != 0 skips the lookup for both null and 0, so 0
                // is accepted as "no parent" and is still passed on unchanged.
                if ((parentObjectId ?? 0) != 0 && objectRepository.GetById(parentObjectId.Value) == null)
                    throw new ArgumentException(Localization.ParentObjectDoesNotExist);

                // Unlike parent and computer set, a creator id of 0 is still looked up, because
                // only HasValue is tested.
                if (creatorPersonId.HasValue && personRepository.GetById(creatorPersonId.Value) == null)
                    throw new ArgumentException(Localization.UserDoesNotExist);

                // Same rule as the parent: null and 0 both skip the existence check.
                if ((computerSetId ?? 0) != 0 && objectRepository.GetById(computerSetId.Value) == null)
                    throw new ArgumentException(Localization.ComputerSetDoesNotExist);
            }

            return objectRepository.CreateFromTemplate(classId: objectClass,
                displayName: name ?? "",
                parentObjectId: parentObjectId,
                creatorPersonId: creatorPersonId,
                skipGenerateFromSequence: skipGenerateFromSequence,
                computerSetId: computerSetId,
                createdUtc: created);
        }

        /// <summary>
        /// Copies one template object under the parent, finishes it with PostCreate, then
        /// recalculates required-property alerts and object names. When the new copy has class id
        /// 6, the direct children of the template are copied under it as well, but their own
        /// children are not. Example: a class-6 template with two children yields three new nodes,
        /// and the alert calculation receives every id that GetComputerSetIds returns for the new
        /// node.
        /// </summary>
        public int Create(int personId, int templateObjectId, int? parentObjectId = null,
                          IEnumerable<int> excludeGeneratingPropertyKindIds = null, bool isSample = false)
        {
            Log.Trace("{PersonId} {TemplateObjectId} {ParentObjectId} {IsSample}", personId, templateObjectId, parentObjectId, isSample);
            // A null parent becomes 0. CopySingleObject treats 0 as the root: it loads no parent
            // row and gives the copy a null parent.
            var newObjectId = CopySingleObject(personId, templateObjectId, parentObjectId ?? 0, isSample);
            // The class is read from the newly created node, while the children are then read from
            // the template, not from the copy.
            bool templateIsComputerSet = (objectRepository.GetById(newObjectId).lintClassId == 6);
            if (templateIsComputerSet)
                foreach (int id in objectRepository.GetFirstLevelChildIds(templateObjectId))
                    CopySingleObject(personId, id, newObjectId, isSample);
            // PostCreate receives the original nullable parent, so
            // SetAsDiscardedAndRemovedByParent runs only when the caller passed a parent value,
            // even if that value is 0.
            PostCreate(personId, newObjectId, parentObjectId, excludeGeneratingPropertyKindIds);
            // The alert calculation takes a comma-joined id string: every id of the computer set
            // for class 6, otherwise only the new id.
            string ids = templateIsComputerSet ? string.Join(",", objectRepository.GetComputerSetIds(newObjectId)) : newObjectId.ToString();
            objectPropertyRepository.CalculateRequiredPropertyAlert(ids);
            // Names are recalculated last, over the whole new subtree, after properties and
            // sequence values have been written.
            objectPropertyRepository.RecalcObjectNameSubtree(newObjectId);
            return newObjectId;
        }

        /// <summary>
        /// Deep copy of a whole subtree. It refuses when the repository reports parentObjectId as a
        /// child of templateObjectId, copies every level through CopyObjectSubtree, and then runs
        /// PostCreate once on the new root with required-property alert calculation turned on.
        /// </summary>
        public int Copy(int personId, int templateObjectId, int parentObjectId)
        {
            Log.Trace("{PersonId} {TemplateObjectId} {ParentObjectId}", personId, templateObjectId, parentObjectId);
            if (objectRepository.IsChildOfParent(parentObjectId, templateObjectId))
                throw new Exceptions.CopyObjectException(Localization.ObjectCannotBeCopiedToItself);

            var newObjectId = CopyObjectSubtree(personId, templateObjectId, parentObjectId);
            PostCreate(personId, newObjectId, parentObjectId, null, true);
            return newObjectId;
        }

        /// <summary>
        /// Finishing steps shared by the copy paths, run once on the root of a new subtree. It
        /// refreshes node paths, applies the discarded or removed state from the parent, generates
        /// sequence-based property values, refreshes the property cache for the subtree, and sets
        /// the default detection profile when none was copied. As the first comment says, the node
        /// path must be refreshed before any property values are written.
        /// </summary>
        private void PostCreate(int personId, int newObjectId, int? parentObjectId, IEnumerable<int> excludeGeneratingPropertyKindIds = null, bool calculateRequiredPropAlert = false)
        {
            // before inserting into properties
            objectRepository.RefreshNodePath(newObjectId);

            // The repository call works on id lists, so a one-element list is passed; the step is
            // skipped when no parent was given.
            if (parentObjectId.HasValue)
                objectRepository.SetAsDiscardedAndRemovedByParent(new List<int> { newObjectId }, parentObjectId.Value);

            // values from sequences are generated only for objects outside templates, samples and property categories
            if (!objectRepository.IsInTemplatesSamplesOrPropCategories(newObjectId))
                GeneratePropertyValuesFromIdSeq(personId, newObjectId, excludeGeneratingPropertyKindIds, calculateRequiredPropAlert);

            // Covers the whole new subtree, including children copied under a class-6 object or by
            // Copy.
            objectPropertyRepository.UpdateCacheForSubtree(newObjectId);

            // Reloads the node because DetectProfileId may have come over with the template; only
            // a missing profile is replaced by the default.
            if (!objectRepository.GetById(newObjectId).DetectProfileId.HasValue)
                detectionRepository.SetDetectionProfileToDefault(newObjectId);
        }

        /// <summary>
        /// Depth-first recursive copy: the node is copied first, then each direct child of the
        /// template is copied under the new node, so a parent always exists before its children.
        /// Recursion depth equals the depth of the template subtree. Alert calculation runs for
        /// every copied node as the recursion unwinds, so children are calculated before their
        /// parent.
        /// </summary>
        private int CopyObjectSubtree(int personId, int templateObjectId, int parentObjectId)
        {
            Log.Trace("{PersonId} {TemplateObjectId} {ParentObjectId}", personId, templateObjectId, parentObjectId);
            //copy object
            int newObjectId = CopySingleObject(personId, templateObjectId, parentObjectId);

            //copy all children
            IEnumerable<int> children = objectRepository.GetFirstLevelChildIds(templateObjectId);
            // Each child gets the new copy as its parent, which rebuilds the same shape one level
            // down.
            foreach (int childId in children)
                CopyObjectSubtree(personId, childId, newObjectId);

            // Runs per node with that node's id only; the subtree-wide cache refresh is left to
            // PostCreate.
            objectPropertyRepository.CalculateRequiredPropertyAlert(newObjectId.ToString());

            return newObjectId;
        }

        /// <summary>
        /// Copies one node with its properties, ancestor rows and history, but not its children. It
        /// resolves the parent (0 means the root), checks whether the destination lies under the
        /// template special object, checks that the template exists and that the person may create
        /// objects under the parent, and only then writes rows. It returns the id read back from
        /// the reloaded node, and it raises the created webhook only after that reload succeeds.
        /// </summary>
        private int CopySingleObject(int personId, int templateObjectId, int parentObjectId, bool isSample = false)
        {
            Log.Trace("{PersonId} {TemplateObjectId} {ParentObjectId} {IsSample}", personId, templateObjectId, parentObjectId, isSample);
            // For a root copy a new empty tblNode is used as the parent so that history can still
            // be built; its intNodeId is 0, so CopyObjectAddHistory adds no entry on a parent.
            tblNode parentObj = (parentObjectId == 0) ? new tblNode() : objectRepository.GetById(parentObjectId) ?? throw new ArgumentException(Localization.DestinationObjectDoesNotExist);

            // parent = Template ?
            var templateSpec = objectRepository.GetSpecialObjectByClassId(ObjectClass.Code.SpecObjTemplate);
            // A copy placed anywhere under the template special object is passed to the repository
            // copy with parentIsTemplate set.
            bool parentIsTemplate = objectRepository.IsChildOfParent(parentObjectId, templateSpec.intNodeId);

            // templateObj must exist
            tblNode templateObj = objectRepository.GetById(templateObjectId);
            // Checked after the parent lookup, so a missing destination is reported before a
            // missing template.
            if (templateObj == null)
                throw new ArgumentException(Localization.ObjectDoesNotExist);

            int newObjectId = 0;
            // The create right is checked on the destination parent, including parent 0 for a root
            // copy.
            if (!objectRightService.HasUserObjectRight(personId, parentObjectId, ObjectRight.Right.CanObjectCreate))
                throw new UnauthorizedAccessException(Localization.DontHavePermissionToCreateNewObject);

            // copy into DB
            newObjectId = objectRepository.Copy(templateObjectId, (parentObjectId != 0 ? parentObjectId : (int?)null),
                                                parentIsTemplate, templateObj.IsDiscarded, DateTime.UtcNow, isSample);

            // copy all Parent objects for th newly copied object
            if (parentObjectId > 0)
                objectRepository.CopyParents(parentObjectId, newObjectId);

            // insert to ParentValue self
            objectRepository.AddParentToSelf(newObjectId);

            // copy object-properites (insert into ObjectProperty (write-time data) and ObjectProperty2 (cash) )
            objectPropertyRepository.CopyObjectProperties(templateObjectId, newObjectId);

            //get inherited props - copy from parent   
            objectPropertyRepository.InsertInheritedProperties(newObjectId);

            // For a user object copied from a template, the responsible-person property is set to
            // the new user itself.
            if (templateObj.lintClassId == (int)ObjectClass.Code.User) //user copied from template
                objectPropertyRepository.SetPersonResponsibleForAssetOnUserToSelf(newObjectId);

            // History is written after the properties, with entries on the new node and, when
            // there is one, on its parent.
            CopyObjectAddHistory(personId, parentObj, templateObj, newObjectId);

            objectPropertyRepository.UpdateCacheAfterObjectCreated(newObjectId);

            // The reload confirms that the row exists; if it is null, an InvalidOperationException
            // is thrown and no webhook fires.
            var node = objectRepository.GetById(newObjectId);
            if (node != null)
            {
                webhookService.WhenObjectCreated(newObjectId);
                return node.intNodeId;
            }
            else
                throw new InvalidOperationException(Localization.ErrorWhileCopyingObject);
        }

        /// <summary>
        /// Gives every property that is bound to an id sequence the next value of that sequence,
        /// one property at a time, through UpdateValueAutoAction with no auto action and without a
        /// cache update. With objectSetId &gt; 0, the candidates come from the whole set and the
        /// exclusion list applies only to properties of objectId itself. Otherwise only the
        /// properties of objectId are read and the exclusion list applies to all of them. Example:
        /// with excluded kind 7, set 10 and object 12, the kind-7 value of object 12 is skipped,
        /// but another set member's kind-7 value is still generated.
        /// </summary>
        public void GeneratePropertyValuesFromIdSeq(int personId, int objectId, IEnumerable<int> excludePropertyKindIds = null, bool calculateRequiredPropAlert = false, int objectSetId = 0)
        {
            Log.Trace("{PersonId} {ObjectId} {CalculateRequiredPropAlert} {ObjectSetId}", personId, objectId, calculateRequiredPropAlert, objectSetId);

            // A null or empty exclusion list gives an empty set, so nothing is filtered out.
            var excludeIds = (excludePropertyKindIds != null && excludePropertyKindIds.Any()) ? new HashSet<int>(excludePropertyKindIds) : new HashSet<int>();

            IEnumerable<ObjectPropertySeqModel> objectProperties;

            // The Where is deferred, so the filter is evaluated by the loop and again by Any
            // below.
            if (objectSetId > 0)
                objectProperties = objectPropertyRepository.GetPropertyAndSeqIdForUpdate(objectSetId).Where(p => p.NodeId != objectId || !excludeIds.Contains(p.KindId));
            else
                objectProperties = objectPropertyRepository.GetPropertyAndSeqIdForUpdate(objectId).Where(p => !excludeIds.Contains(p.KindId));

            foreach (var property in objectProperties)
            {
                // Each call draws a new value from that property's sequence, so one value is used
                // up per updated property.
                string newValue = objectPropertyRepository.GetNextSeqValue(property.SeqId);
                // Each update asks for a required-property alert calculation whatever the
                // calculateRequiredPropAlert argument says.
                objectPropertyService.UpdateValueAutoAction(property.NodeId, property.KindId, personId, newValue, AssetAutoAction.AutoActionTypes.None, updateCache: false, calculateRequiredPropAlert: true);
            }

            // The final whole-object alert run happens only when at least one property was found
            // and the caller asked for it; it covers objectId only, even in the set case.
            if (objectProperties.Any() && calculateRequiredPropAlert) objectPropertyRepository.CalculateRequiredPropertyAlert(objectId.ToString());
        }

        /// <summary>
        /// Writes the history for a copy: one row on the new object pointing at its parent and,
        /// when the parent is a real node (id &gt; 0), one row on the parent pointing at the new
        /// object. The two rows use flags 1280 and 1024 as given here. For a root copy, OpObjectId
        /// is null and no row is written on a parent.
        /// </summary>
        private void CopyObjectAddHistory(int personId, tblNode parentObj, tblNode templateObj, int newObjectId)
        {
            Log.Trace("{PersonId} {NewObjectId}", personId, newObjectId);
            var op = new ObjectHistoryModel()
            {
                ObjectId = newObjectId,
                PersonId = personId,
                Flags = 1280,
                OpObjectId = (parentObj.intNodeId != 0 ? parentObj.intNodeId : (int?)null),
                OpObjectName = parentObj.txtPath + "/" + parentObj.txtName
            };
            objectRepository.AddHistory(op);
            // A root copy uses an empty parent node whose id is 0, so this second entry is
            // skipped.
            if (parentObj.intNodeId > 0)
            {
                ObjectHistoryModel op2 = new ObjectHistoryModel
                {
                    ObjectId = parentObj.intNodeId,
                    PersonId = personId,
                    Flags = 1024,
                    OpObjectId = newObjectId,
                    OpObjectName = templateObj.txtName
                };
                objectRepository.AddHistory(op2);
            }
        }

        /// <summary>
        /// Deletes objects from the recycle bin: either everything in it, or everything except
        /// excludeIds. It requires the AssetAdministrators global role, finds the trash special
        /// object, and refuses while the bin holds licensed organizations. It then works out the
        /// ids to remove and throws confirmation exceptions for rule usage (unless rulesConfirmed)
        /// and for responsibility issues (unless forceCheck). Responsibility assignments are
        /// cleared before the transaction; rule references and the deletion itself run inside one
        /// transaction.
        /// </summary>
        public void EmptyRecycleBin(int personId, bool forceCheck = false, IEnumerable<int> excludeIds = null, bool rulesConfirmed = false)
        {
            Log.Trace("{PersonId} {ForceCheck} {ExcludeIdsCount} {RulesConfirmed}", personId, forceCheck, excludeIds?.Count() ?? 0, rulesConfirmed);
            if (!personRightsService.HaveGlobalRole(personId, RoleBehaviorId.AssetAdministrators, true))
                throw new UnauthorizedAccessException(Localization.DontHavePermissionToEmptyRecycleBin);

            // objectId must be Trash
            tblNode trashObj = GetSpecial(ObjectClass.Code.SpecObjTrash);

            if (trashObj == null)
                throw new InvalidOperationException(Localization.RecycleBinHasNotBeenFound);

            // The license check has no confirmation flag, so it blocks the call every time it
            // reports a licensed organization.
            if (objectRepository.RecycleBinCheckLicenses(trashObj.intNodeId))
                throw new InvalidOperationException(Localization.LicensedOrganizationInRecycleBin);

            // selective empty — filter out kept ids before any further processing
            var ids = objectRepository.GetRecycleBinObjectIds(trashObj.intNodeId).ToList();
            // A null or empty excludeIds means a full empty; any non-empty set switches to
            // deleting by id list.
            var excludeIdSet = excludeIds != null ? new HashSet<int>(excludeIds) : null;
            // Example: bin ids 5, 6 and 7 with excludeIds {6} give idsToRemove 5 and 7.
            var idsToRemove = (excludeIdSet != null && excludeIdSet.Count > 0)
                ? ids.Where(id => !excludeIdSet.Contains(id)).ToList()
                : ids;

            // Skipped when nothing is to be removed; the rule check takes a comma-joined id
            // string.
            if (!rulesConfirmed && idsToRemove.Count > 0 && objectRuleService.IsObjectUsedInRule(string.Join(",", idsToRemove)))
                throw new ObjectsUsedInRulesException(Localization.MovedObjectsUsedInObjectRules + "\r\n" + Localization.DoYouWantToContinue);

            var responsibilityIssues = idsToRemove.Count > 0
                ? objectResponsibilityGuardService.GetObjectsWithResponsibilityIssues(idsToRemove).ToList()
                : new List<int>();

            if (!forceCheck
                && responsibilityIssues.Any())
            {
                // The exception carries the affected ids so the caller can report which objects
                // would lose responsibility.
                throw new ObjectsHaveResponsibilityIssuesException(Localization.ObjectsHaveResponsibilityIssuesBeforeDelete)
                {
                    AffectedObjectIds = responsibilityIssues
                };
            }

            // With forceCheck, the assignments are cleared here, before the transaction is opened.
            if (forceCheck && idsToRemove.Count > 0)
                objectResponsibilityGuardService.ClearResponsibilityAssignments(idsToRemove, personId);

            using (var tx = dbContext.GetScope())
            {
                tx.BeginTransaction();

                // Must be before we start removing objects from library
                if (idsToRemove.Count > 0)
                {
                    // Rule-log references are cleared in the same transaction, right after the
                    // objects are taken out of the rules.
                    objectRuleService.RemoveObjectsFromRules(idsToRemove);
                    objectRuleRepository.ClearObjectRuleLogReferences(idsToRemove);
                }

                // selective empty — delete idsToRemove while preserving the excluded ones
                if (excludeIdSet != null && excludeIdSet.Count > 0)
                {
                    // When every bin object is excluded, idsToRemove is empty and nothing is
                    // deleted.
                    if (idsToRemove.Count > 0)
                        objectRepository.Delete(string.Join(",", idsToRemove));
                }
                else
                {
                    // A full empty deletes by the trash node id with the second argument true,
                    // unlike the selective path, which passes the object ids.
                    objectRepository.Delete(trashObj.intNodeId.ToString(), true); //all
                }

                tx.CommitTransaction();
            }
        }

        /// <summary>
        /// Returns null without a query for a class code that ObjectClass.IsSpecial rejects;
        /// EmptyRecycleBin checks for that null.
        /// </summary>
        public tblNode GetSpecial(ObjectClass.Code objectClassCode)
        {
            Log.Trace("{ObjectClassCode}", objectClassCode);
            if (!ObjectClass.IsSpecial((int)objectClassCode))
                return null;

            return objectRepository.GetSpecialObjectByClassId(objectClassCode);
        }

        /// <inheritdoc/>
        public async Task<tblNode> GetSpecialAsync(ObjectClass.Code objectClassCode, CancellationToken cancellationToken)
        {
            Log.Trace("{ObjectClassCode}", objectClassCode);
            if (!ObjectClass.IsSpecial((int)objectClassCode))
                return null;

            // The cancellation token goes to the repository; the special-class check above does
            // not look at it.
            return await objectRepository.GetSpecialObjectByClassIdAsync(objectClassCode, cancellationToken);
        }

        /// <summary>
        /// Checks read access relative to the person's own user node, found through
        /// GetUserNodeIdByPersonId, before loading the object.
        /// </summary>
        public tblNode GetById(int personId, int objectId)
        {
            var rootNodeId = objectRepository.GetUserNodeIdByPersonId(personId);
            if (!objectRightService.CanNodePersonRead(rootNodeId, personId, objectId))
                throw new UnauthorizedObjectOperationException(Localization.DontHavePermissionToObject);

            return objectRepository.GetById(objectId);
        }

        public IEnumerable<int> GetNodePath(int personId, int objectId)
        {
            // Uses the per-object CanObjectRead right, unlike the node-relative check in GetById.
            if (!objectRightService.HasUserObjectRight(personId, objectId, ObjectRight.Right.CanObjectRead))
                throw new UnauthorizedObjectOperationException(Localization.DontHavePermissionToObject);

            return objectRepository.GetNodePath(objectId);
        }

        /// <summary>
        /// Returns the existing imported-objects folder of the given type, or creates one when the
        /// repository finds none. A new folder is made from a fixed template class and given a
        /// fixed icon: 61 and 107 for the ImportedEntraIdObjects type, 33 and 134 for any other
        /// type. folderName is used only when a folder is created; an existing folder keeps its
        /// name.
        /// </summary>
        public int FindOrCreateImportedObjectsFolder(ObjectClass.ImportedObjectsFolderType folderType, string folderName)
        {
            Log.Trace("{FolderName}", folderName);
            // finding special folder for imported objects
            int folderId = objectRepository.GetImportedObjectsFolder(folderType)?.intNodeId ?? 0;

            if (folderId == 0)
            {   // Is Deleted
                int templateId = folderType == ObjectClass.ImportedObjectsFolderType.ImportedEntraIdObjects ? 61 : 33;
                int iconId = folderType == ObjectClass.ImportedObjectsFolderType.ImportedEntraIdObjects ? 107 : 134;
                folderId = objectRepository.CreateFromTemplate(classId: templateId, displayName: folderName);
                objectRepository.UpdateIconOnImportedObjectsFolder(folderId, iconId);
            }

            return folderId;
        }

        /// <summary>
        /// Finds the parent folder, destination of new/modified user object.
        /// Folder name is constructed from street, city and country name modified with rules.
        /// </summary>
        /// <param name="nodePath">NodePath defining destination in Enterprise Manager - organization structure</param>
        /// <param name="properties">user object properties</param>
        /// <param name="isCreateEvent">True if created event of user object</param>
        /// <returns>parent folder for new/modified user object</returns> 
        public int FindOrCreateOrganizationStructureDestination(string nodePath, IDictionary<KindCode, object> properties, bool isCreateEvent, ref string organizationProperties)
        {
            Log.Trace("{NodePath} {IsCreateEvent} {OrganizationProperties}", nodePath, isCreateEvent, organizationProperties);
            // The order of the pattern drives CreateOrFindOrganizationStructure: the first class
            // left after filtering is looked up under parent 0, and each later one under the
            // result of the one before it.
            List<int> nodeCode = objectRepository.GetOrganizationalStructureClassIdPattern();

            // A pattern of two or fewer entries sends users to the common imported folder, with a
            // warning in the tenant diagnostics log.
            if (nodeCode.Count <= 2)
            {
                tenantLogService.GetDiagnosticsLogger().Warn("Organization template definition not found. Users are imported into common folder.");
                return FindOrCreateImportedObjectsFolder(ObjectClass.ImportedObjectsFolderType.ImportedEntraIdObjects, Localization.ImportedFromMicrosoftEntraIDFolderName);
            }
            else if (!HasSupportedObjectTypes(nodeCode) ||
                        !HasCompleteStructureData(nodeCode, properties, isCreateEvent, ref organizationProperties))
            {
                //Organization has no street or city or country filled in. User is moved into the imported objects folder
                return FindOrCreateImportedObjectsFolder(ObjectClass.ImportedObjectsFolderType.ImportedEntraIdObjects, Localization.ImportedFromMicrosoftEntraIDFolderName);
            }
            // Reached only when every class left after filtering is mapped and every mapped kind
            // has a value in properties, so the indexer lookups in
            // CreateOrFindOrganizationStructure find their keys.
            return CreateOrFindOrganizationStructure(nodePath, nodeCode, properties);
        }

        /// <summary>
        /// Fails on the first class left after filtering that has no entry in classKindMapping, and
        /// logs that class to the tenant diagnostics log; an empty filtered pattern passes.
        /// </summary>
        private bool HasSupportedObjectTypes(List<int> organizationalStructureClassIdPattern)
        {
            foreach (int item in FilterExcludedClassIdItems(organizationalStructureClassIdPattern)) 
            {               
                if (!classKindMapping.TryGetValue((ClassCode)item, out var kindCodeValue))
                {
                    tenantLogService.GetDiagnosticsLogger().Warn($"Organization template contains unsupported object type. ClassCode: {item}. Users are imported into common folder.");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Resets organizationProperties, then appends "Kind:&lt;not defined&gt;; " for each
        /// missing kind, so the caller gets every gap and not only the first. isCreateEvent does
        /// not change the result. It must run after HasSupportedObjectTypes, because the indexer
        /// throws KeyNotFoundException for an unmapped class; the || in the caller makes sure of
        /// that. Example: with a Country and City pattern and only Country present, it returns
        /// false and "City:&lt;not defined&gt;; ".
        /// </summary>
        private bool HasCompleteStructureData(List<int> organizationalStructureClassIdPattern, IDictionary<KindCode, object> properties, bool isCreateEvent, ref string organizationProperties)
        {
            Log.Trace("{IsCreateEvent} {OrganizationProperties}", isCreateEvent, organizationProperties);
            bool isKindComplete = true;
            organizationProperties = string.Empty;
            foreach (int item in FilterExcludedClassIdItems(organizationalStructureClassIdPattern)) 
            {
                // Missing properties count on create and update events alike.
                if (!properties.ContainsKey(classKindMapping[(ClassCode)item]))
                {
                    isKindComplete = false;
                    organizationProperties = organizationProperties + classKindMapping[(ClassCode)item].ToString() + ":<not defined>; ";
                }
            }
            return isKindComplete;
        }

        /// <summary>
        /// Drops the Jobtitle, OrganizationOrDepartment and User classes. The support check, the
        /// completeness check and the build loop all use this filter, so all three see the same
        /// classes.
        /// </summary>
        private IEnumerable<int> FilterExcludedClassIdItems(List<int> organizationalStructureClassIdPattern)
        {
            return organizationalStructureClassIdPattern.Where(x => x != (int)ClassCode.Jobtitle && x != (int)ClassCode.OrganizationOrDepartment && x != (int)ClassCode.User);
        }

        /// <summary>
        /// Walks the filtered pattern from the top down. At each level it finds the entity by
        /// class, property value and current parent, or creates one when the lookup returns key 0,
        /// and then uses its id as the parent for the next level. It joins the returned Value
        /// strings with "/". It returns the id of the deepest entity, or 0 when nodePath is
        /// non-empty and equals the joined path. Example: Values "A" and "B" give "A/B"; with
        /// nodePath "A/B" the result is 0.
        /// </summary>
        private int CreateOrFindOrganizationStructure(string nodePath, List<int> orgObjectClassIds, IDictionary<KindCode, object> properties)
        {
            Log.Trace("{NodePath}", nodePath);
            KeyValuePair<int, string> destinationParentNodeId = default;
            int parentNodeId = 0;
            string orgNodePath = string.Empty;
            foreach (int item in FilterExcludedClassIdItems(orgObjectClassIds))
            {
                if (classKindMapping.TryGetValue((ClassCode)item, out var kindCodeValue))
                {
                    // The indexer depends on HasCompleteStructureData having found the key;
                    // ToString throws if the stored value is null.
                    string searchedKindValue = properties[kindCodeValue].ToString();

                    if (classKindMapping.ContainsKey((ClassCode)item))
                    {
                        destinationParentNodeId = objectRepository.GetOrganizationalStructureEntity((ClassCode)item, searchedKindValue, parentNodeId);

                        // Key 0 from the lookup means no matching entity exists under this parent,
                        // so one is created there.
                        if (destinationParentNodeId.Key == 0)
                        {
                            destinationParentNodeId = objectRepository.CreateOrganizationalStructureEntity((ClassCode)item, searchedKindValue, parentNodeId);
                        }
                    }
                }


                // Runs for every filtered class; because HasSupportedObjectTypes has passed, each
                // class has updated destinationParentNodeId above.
                parentNodeId = destinationParentNodeId.Key;
                orgNodePath += string.IsNullOrEmpty(orgNodePath) ? destinationParentNodeId.Value : "/" + destinationParentNodeId.Value;

            }
            // A null or empty nodePath gives the id of the deepest entity.
            if (string.IsNullOrEmpty(nodePath)) return destinationParentNodeId.Key;
            return (string.Equals(nodePath, orgNodePath)) ? 0 : destinationParentNodeId.Key;
        }

        /// <summary>
        /// A non-positive or unknown id throws ArgumentException before the ancestor search is
        /// handed to the repository.
        /// </summary>
        public int ClosestParentOfType(int objectId, int parentObjectTypeId)
        {
            Log.Trace("{ObjectId} {ParentObjectTypeId}", objectId, parentObjectTypeId);
            if (objectId <= 0)
                throw new ArgumentException(Localization.ObjectDoesNotExist);

            if (objectRepository.GetById(objectId) == null)
                throw new ArgumentException(Localization.ObjectDoesNotExist);

            return objectRepository.ClosestParentOfType(objectId, parentObjectTypeId);
        }

        /// <summary>
        /// Uses the same id validation as ClosestParentOfType before the repository test.
        /// </summary>
        public bool IsDescendantOf(int objectId, int objectClassId)
        {
            Log.Trace("{ObjectId} {ObjectClassId}", objectId, objectClassId);
            if (objectId <= 0)
                throw new ArgumentException(Localization.ObjectDoesNotExist);

            if (objectRepository.GetById(objectId) == null)
                throw new ArgumentException(Localization.ObjectDoesNotExist);

            return objectRepository.IsDescendantOf(objectId, objectClassId);
        }

        /// <summary>
        /// Sends the ids to the repository in chunks of 1000 and joins the results in chunk order;
        /// an empty input gives an empty list.
        /// </summary>
        public IEnumerable<int> FilterDescendantsOf(IEnumerable<int> objectIds, int parentClassId)
        {
            Log.Trace("{ParentClassId}", parentClassId);
            var result = new List<int>();

            foreach (var chunk in objectIds.Chunk(1000))
                result.AddRange(objectRepository.FilterDescendantsOf(chunk, parentClassId));

            return result;
        }

        /// <summary>
        /// Public bulk move, with confirmation checks run before MoveCommonPart. For a destination
        /// under class 2, it refuses any object used on a license and also checks rule usage and
        /// responsibility issues. For any destination it gathers warnings about lost user
        /// responsibility and about moving a licensed computer into another organization, and
        /// unless forceCheck is set it throws them as one exception. Every check throws before
        /// anything changes, so a retry with forceCheck or rulesConfirmed gets past the matching
        /// check; the license check cannot be skipped.
        /// </summary>
        public void Move(IEnumerable<int> objectIds, int destinationObjectId, bool forceCheck,
                         bool callCustomAction = true, bool rulesConfirmed = false)
        {
            Log.Trace("{DestinationObjectId} {ForceCheck} {CallCustomAction} {RulesConfirmed}", destinationObjectId, forceCheck, callCustomAction, rulesConfirmed);
            // The class-2 test turns on the organization checks below; MoveCommonPart repeats the
            // same test.
            bool destinationIsOrganization = objectRepository.IsDescendantOf(destinationObjectId, 2);

            if (destinationIsOrganization)
            {
                var objects = objectRepository.GetIndependentObjects(string.Join(",", objectIds));
                foreach (var obj in objects)
                    if (obj.IsUsedOnLicense)
                        throw new InvalidBulkMoveException(string.Format(Localization.OrganizationCannotBeDeletedBacauseOfLicenseSpecific, obj.Name));
            }

            var warningMessages = new List<string>();

            bool willLoseResponsibility = false;
            // The repository is asked per chunk of 2000 ids until one chunk reports a loss; later
            // chunks are then skipped.
            foreach (var chunk in objectIds.Chunk(2000))
            {
                if (!willLoseResponsibility)
                    willLoseResponsibility = objectRepository.LooseResponsibilityWhenMoving(chunk, destinationObjectId);
            }
            // Only records the warning; the throw waits until all warnings have been gathered.
            if (!forceCheck & willLoseResponsibility)
                warningMessages.Add(Localization.EmptyingUserResponsibility);

            // A non-empty name from MovingPCWithOrgLicToAnotherOrgName adds the second warning.
            if (!forceCheck && !string.IsNullOrEmpty(objectRepository.MovingPCWithOrgLicToAnotherOrgName(string.Join(",", objectIds), destinationObjectId)))
                warningMessages.Add(Localization.MovingComputerWithLicenseToAnotherOrganization);

            // Both warnings are joined into one message ending with the continue prompt, so the
            // caller confirms them together.
            if (warningMessages.Count != 0)
                throw new ObjectsWillLoseResponsibilityException(string.Join("\r\n", warningMessages) + "\r\n" + Localization.DoYouWantToContinue);

            // Comes after the warning check, so an organization move may need two confirmations:
            // forceCheck first, then rulesConfirmed.
            if (destinationIsOrganization && !rulesConfirmed && objectRuleService.IsObjectUsedInRule(string.Join(",", objectIds)))
                throw new ObjectsUsedInRulesException(Localization.MovedObjectsUsedInObjectRules + "\r\n" + Localization.DoYouWantToContinue);

            if (destinationIsOrganization && !forceCheck)
            {
                // Responsibility issues are checked on the ids as passed in, before they are
                // reduced to independent objects.
                var issues = objectResponsibilityGuardService.GetObjectsWithResponsibilityIssues(objectIds).ToList();
                if (issues.Count > 0)
                    throw new ObjectsHaveResponsibilityIssuesException(Localization.ObjectsHaveResponsibilityIssuesBeforeMove)
                    {
                        AffectedObjectIds = issues
                    };
            }

            // MoveCommonPart repeats no confirmation check, so everything that needs confirming
            // must be done above.
            MoveCommonPart(objectIds, destinationObjectId, callCustomAction);
        }

        //Insert or Move bulk
        private void MoveCommonPart(IEnumerable<int> objectIds, int destinationObjectId, bool callCustomAction = true)
        {
            Log.Trace("{DestinationObjectId} {CallCustomAction}", destinationObjectId, callCustomAction);
            var destinationIsOrganization = objectRepository.IsDescendantOf(destinationObjectId, 2);
            // Class 31 turns on the same license and detection clean-up that organization
            // destinations get.
            var destinationIsRecycleBin = objectRepository.IsDescendantOf(destinationObjectId, 31);
            // Both flags are set here, so the None test below never holds and only
            // callCustomAction decides whether the custom-app interface is checked.
            var autoActionType = AssetAutoAction.AutoActionTypes.ObjectMoving | AssetAutoAction.AutoActionTypes.ObjectMoved;
            var failedObjectIds = new HashSet<int>();
            // Try move independent objects to trash without actual Move
            objectIds = objectRepository.GetIndependentObjectIds(string.Join(",", objectIds));
            bool isCustomAppAssigned = false;
            if (!(autoActionType == AssetAutoAction.AutoActionTypes.None) && callCustomAction)
                isCustomAppAssigned = objectAutoActionService.IsInterfaceActivated("IObjectMoveAutoAction");
            var callbackResults = new List<ObjectMoveResult>();
            var filteredObjectIds = objectIds.ToList();

            // Call on Moving
            if (isCustomAppAssigned && autoActionType.HasFlag(AssetAutoAction.AutoActionTypes.ObjectMoving))
            {
                // A rejected object is taken out of the working list and recorded for the final
                // exception and in failedObjectIds; the other objects carry on.
                foreach (var objectId in objectIds)
                {
                    var res = objectAutoActionService.OnObjectMoving(objectId, destinationObjectId, currentPersonService.Get().iPersonId);
                    if (!res.Success)
                    {
                        callbackResults.Add(res);
                        filteredObjectIds.Remove(objectId);
                        failedObjectIds.Add(objectId);
                    }
                }
                // From here objectIds holds only accepted independent objects, and everything
                // below uses it.
                objectIds = filteredObjectIds;
            }

            // A configured count of 0 or less falls back to chunks of one object. Example: 5 ids
            // with a count of 2 give the chunks [a,b], [c,d] and [e].
            int chunkSize = propertyRepository.AM_BulkMoveNodesCnt.Value > 0 ? propertyRepository.AM_BulkMoveNodesCnt.Value : 1;
            var chunks = new List<List<int>>();
            var moveResult = ObjectsBulkMoveResult.Ok;
            // Some errors are detected on DB level and cannot detect all at once. However the procedure returns only the first error
            // that occured. This is the workaround to split the objects into chunks of the configured size

            IEnumerable<ResponsibleUserModel> oldUsersResponsibleOnMovedObjects;

            for (int i = 0; i < objectIds.Count(); i += chunkSize)
            {
                chunks.Add(objectIds.Skip(i).Take(chunkSize).ToList());
            }

            // Old parents are read before the move. They are used to skip objects that were
            // already under the destination and to pass the origin parent to callbacks and
            // webhooks.
            var oldParents = new List<tblNodeParent>();
            foreach (var chunk in objectIds.Chunk(1000))
                oldParents.AddRange(objectRepository.GetParents(chunk));

            var timeStamp = DateTime.UtcNow; //setting same timestamp for whole operation

            // Responsible users are read before any change and handed to
            // CheckForAssignedAndReturnedAsset after the commit.
            oldUsersResponsibleOnMovedObjects = objectPropertyService.GetResponsibleUsers(objectIds);

            // Runs for every remaining object, before the transaction is opened.
            if (destinationIsOrganization)
                objectResponsibilityGuardService.ClearResponsibilityAssignments(objectIds, currentPersonService.Get().iPersonId);

            using (var tx = dbContext.GetScope())
            {
                tx.BeginTransaction();

                foreach (var chunk in chunks)
                {
                    string strChunk = string.Join(",", chunk);

                    // The result flags of all chunks are OR-ed together, so an error from one
                    // chunk survives later successful chunks; a destination of 0 is passed as
                    // null.
                    moveResult = moveResult | objectRepository.MoveBulk(strChunk, (destinationObjectId != 0) ? destinationObjectId : (int?)null, currentPersonService.Get().iPersonId, timeStamp);

                    if (destinationIsOrganization || destinationIsRecycleBin)
                    {
                        // License release and OEM invalidation happen only when Software_Metering
                        // is activated, and the person context is set before them.
                        if (activationKeyService.IsModuleActivated(ModuleId.Software_Metering))
                        {
                            licenseService.SetContextInfo(currentPersonService.Get().iPersonId);
                            licenseService.ReleaseAllObject(strChunk);
                            licenseService.InvalidateAllObjectOem(strChunk, currentPersonService.Get().iPersonId, timeStamp);
                        }

                        // Licenses are released/removed on computer set objects when the objects are moved
                        // The 'id's of the software on the cllient machines are also removed
                        // On the server side, the SW is uninstalled and the scheduled scan/detection request is canceled
                        objectRepository.UninstallSWFromAllChildrenComputers(strChunk, currentPersonService.Get().iPersonId, timeStamp);
                        objectRepository.CancelDetectionRequests(strChunk, timeStamp);
                        objectRepository.RemoveDetectionActions(strChunk);
                    }

                    if (destinationIsOrganization)
                    {
                        // Rule references are removed per chunk inside the transaction, and only
                        // for organization destinations.
                        objectRuleService.RemoveObjectsFromRules(chunk);
                    }
                }

                tx.CommitTransaction();
            }

            // Runs after the commit, using the responsible users recorded before the move.
            objectPropertyService.CheckForAssignedAndReturnedAsset(oldUsersResponsibleOnMovedObjects, currentPersonService.Get().iPersonId);

            // Object whose parentId was changed during the execution of procedure ObjectMoveBulk.
            // This means it was not successfully moved to the destination
            var newParents = new List<tblNodeParent>();
            // An object whose parent is not the destination is added to failedObjectIds, so it
            // gets no moved callback or webhook and appears in the exception lists below.
            foreach (var chunk in objectIds.Chunk(1000))
                newParents.AddRange(objectRepository.GetParents(chunk));
            foreach (var np in newParents)
            {
                if (np.lintParentNodeId != destinationObjectId)
                    failedObjectIds.Add(np.lintNodeId);
            }

            foreach (var objectId in objectIds)
            {
                // Every id still in objectIds must have a row in oldParents, or First throws.
                // Moved callbacks and webhooks fire only for objects whose parent before the move
                // was not the destination and that did not fail to move.
                var originNode = oldParents.First(obj => obj.lintNodeId == objectId);
                if (originNode.lintParentNodeId != destinationObjectId && !failedObjectIds.Contains(objectId))
                {
                    // Call on Moved
                    if (isCustomAppAssigned && autoActionType.HasFlag(AssetAutoAction.AutoActionTypes.ObjectMoved))
                        objectAutoActionService.OnObjectMoved(objectId, originNode.lintParentNodeId, currentPersonService.Get().iPersonId);

                    webhookService.WhenObjectMoved(objectId, originNode.lintParentNodeId);
                }
            }

            // Only the first callback message is reported, but FailedObjectIds holds every object
            // that failed for any reason.
            if (callbackResults.Any())
            {
                // Throw after all objects have been moved
                throw new ObjectMoveAutoActionException(callbackResults.First().Message)
                {
                    FailedObjectIds = failedObjectIds
                };
            }

            var msgList = new List<string>();
            // return load result
            if (moveResult == ObjectsBulkMoveResult.Ok)
                return;
            // For a single-object move the object is loaded so its name can go into specific
            // messages; for several objects obj stays null and generic reasons are collected.
            var obj = default(tblNode);
            if (objectIds.Count() == 1)
            {
                obj = objectRepository.GetById(objectIds.First()) ?? throw new ArgumentException(Localization.ObjectDoesNotExist);
            }

            // NoRights stops the method with its own message and no other reasons.
            if (moveResult.HasFlag(ObjectsBulkMoveResult.NoRights))
                throw new InvalidBulkMoveException(Localization.ObjectsCannotBeMovedBecauseOfPermission)
                {
                    FailedObjectIds = failedObjectIds
                };

            // Each of the remaining flags adds one reason line, and several can combine into one
            // InvalidBulkMoveException.
            if (moveResult.HasFlag(ObjectsBulkMoveResult.SomeRightsMissing))
                msgList.Add(Localization.ObjectsCannotBeMovedReasonPermission);

            if (moveResult.HasFlag(ObjectsBulkMoveResult.ObjectNotMovable))
                msgList.Add(Localization.ObjectsCannotBeMovedReasonUntransferable);

            if (moveResult.HasFlag(ObjectsBulkMoveResult.IsTargetObject))
                msgList.Add(Localization.ObjectsCannotBeMovedReasonTargetObject);

            // For a single object this becomes a specific InvalidMoveException naming it; for a
            // bulk move it adds a reason line instead.
            if (moveResult.HasFlag(ObjectsBulkMoveResult.TargetObjectIsChildObjectOfTransferred))
            {
                if (obj != null)
                    throw new InvalidMoveException(string.Format(Localization.ObjectCannotBeMoveToItself, obj.txtName))
                    {
                        FailedObjectIds = failedObjectIds
                    };
                else
                    msgList.Add(Localization.ObjectsCannotBeMovedReasonChildObject);
            }

            if (moveResult.HasFlag(ObjectsBulkMoveResult.AlreadyInTarget))
            {
                if (obj != null)
                    throw new InvalidMoveException(string.Format(Localization.ObjectIsAlreadyChildOfDestinationObject, obj.txtName))
                    {
                        FailedObjectIds = failedObjectIds
                    };
                else
                    msgList.Add(Localization.ObjectsCannotBeMovedReasonAlreadyMoved);
            }

            // Example: SomeRightsMissing together with ObjectNotMovable on a bulk move gives the
            // header line followed by two reason lines.
            var messageToReport = Localization.SomeObjectWereNotTransferred + "\r\n" +
                                    string.Join("\r\n", msgList);

            // If the result holds only flags that are not tested above, msgList stays empty and
            // the method returns without an error.
            if (msgList.Any())
                throw new InvalidBulkMoveException(messageToReport)
                {
                    FailedObjectIds = failedObjectIds
                };
        }

        /// <summary>
        /// Sorts the independent objects, leaving out ClassId 2, into four groups: used on a
        /// license (message only), already in the trash (deleted), templates (deleted one by one
        /// with upkeep of the default template) and the rest (moved to the trash). Responsibility
        /// issues block everything unless forceCheck is set. Moves run first, then the trash
        /// deletions in one transaction, then each template in its own transaction. SQL errors
        /// become messages instead of stopping the method, and all messages are thrown at the end.
        /// </summary>
        public void Remove(IEnumerable<int> objectIds, bool forceCheck = false, bool callCustomAction = true)
        {
            Log.Trace("{ForceCheck} {CallCustomAction}", forceCheck, callCustomAction);
            var allObjectIds = string.Join(",", objectIds);
            var removeResult = objectRepository.GetIndependentObjects(allObjectIds)
                                               .Where(obj => obj.ClassId != 2);
            var toMoveIds = new List<int>();
            var toDeleteIds = new List<int>();
            var templatesToDelete = new List<int>();
            var deletedTemplates = new List<int>();
            var messageList = new List<string>();
            var objectsWithResponsibilityIssues = new List<int>();
            bool hasResponsibilityIssue = false;

            foreach (var obj in removeResult)
            {
                // Counts as having responsibility either when the object is responsible or when it
                // has a responsible person.
                bool hasResponsibility = obj.IsResponsible || obj.HasPersonResponsible;

                if (hasResponsibility && !forceCheck)
                    objectsWithResponsibilityIssues.Add(obj.ObjectId);

                // A licensed object is neither moved nor deleted; its message is collected and
                // thrown at the end.
                if (obj.IsUsedOnLicense)
                    messageList.Add(Localization.OrganizationCannotBeDeletedBacauseOfLicense);
                else if (obj.IsInTrash)
                {
                    toDeleteIds.Add(obj.ObjectId);
                    // Any responsible object headed for deletion switches the exception text to
                    // the before-delete variant; otherwise the before-move text is used.
                    if (hasResponsibility)
                        hasResponsibilityIssue = true;
                }
                else if (obj.IsTemplate)
                {
                    templatesToDelete.Add(obj.ObjectId);
                    if (hasResponsibility)
                        hasResponsibilityIssue = true;
                }
                else
                    toMoveIds.Add(obj.ObjectId);
            }

            // Thrown before any change and lists every affected object; with forceCheck the list
            // stays empty and this is skipped.
            if (objectsWithResponsibilityIssues.Count != 0)
                throw new ObjectsHaveResponsibilityIssuesException(hasResponsibilityIssue ? Localization.ObjectsHaveResponsibilityIssuesBeforeDelete : Localization.ObjectsHaveResponsibilityIssuesBeforeMove)
                {
                    AffectedObjectIds = objectsWithResponsibilityIssues
                };

            if (toMoveIds.Count != 0)
            {
                var trash = GetSpecial(ObjectClass.Code.SpecObjTrash);
                // Goes straight to MoveCommonPart, so the license, warning and rule checks in Move
                // do not apply to these objects.
                MoveCommonPart(toMoveIds, trash.intNodeId, callCustomAction);
            }

            if (toDeleteIds.Count != 0)
            {
                // An SqlException from this block becomes a message, and the template step still
                // runs.
                try
                {
                    // With forceCheck, responsibility is cleared for the trash objects before
                    // their transaction opens.
                    if (forceCheck)
                        objectResponsibilityGuardService.ClearResponsibilityAssignments(toDeleteIds, currentPersonService.Get().iPersonId);

                    using (var tx = dbContext.GetScope())
                    {
                        tx.BeginTransaction();

                        if (activationKeyService.IsModuleActivated(ModuleId.Software_Metering))
                            licenseService.SetContextInfo(currentPersonService.Get().iPersonId);

                        // Rule references and rule-log references are cleared before the delete,
                        // in the same transaction, the same order EmptyRecycleBin uses.
                        objectRuleService.RemoveObjectsFromRules(toDeleteIds);
                        objectRuleRepository.ClearObjectRuleLogReferences(toDeleteIds);

                        objectRepository.Delete(string.Join(",", toDeleteIds));

                        tx.CommitTransaction();
                    }
                }
                catch (SqlException ex)
                {
                    messageList.Add(ex.Message);
                }
            }

            if (templatesToDelete.Any())
            {
                // Each template has its own transaction, so a failure on one template does not
                // undo templates already deleted.
                foreach (var tition in templatesToDelete)
                {
                    try
                    {
                        using (var tx = dbContext.GetScope())
                        {
                            tx.BeginTransaction();
                            if (activationKeyService.IsModuleActivated(ModuleId.Software_Metering))
                                licenseService.SetContextInfo(currentPersonService.Get().iPersonId);
                            var node = objectRepository.GetById(tition);
                            int? defTemplateId = objectTypeService.GetDefaultTemplateId(node.lintClassId);
                            int defTemplateCount = objectRepository.GetObjectTypeOccurence(tition, node.lintClassId, objectIds, true);
                            int templateCount = objectRepository.GetObjectTypeOccurence(tition, node.lintClassId, Enumerable.Empty<int>());
                            // The 5000 threshold splits class ids between the two
                            // keep-the-template conditions below and the object-type removal after
                            // the delete.
                            bool isNotOrg = node.lintClassId < 5000; //=Organization
                                                                     // deleting last template occurence of object type
                            if ((defTemplateCount == 0 && isNotOrg) || (!isNotOrg && templateCount > 0 && defTemplateCount == 0))
                            {
                                // The template is kept: the warning is added once, the transaction
                                // is committed with no changes, and the loop moves on without
                                // adding the id to deletedTemplates.
                                if (!messageList.Contains(Localization.DeleteObjectTemplatesOccurencesWarning, StringComparer.OrdinalIgnoreCase))
                                    messageList.Add(Localization.DeleteObjectTemplatesOccurencesWarning);
                                tx.CommitTransaction();
                                continue;
                            }
                            // deleting default template for object type
                            if (tition == defTemplateId)
                            {
                                // When the deleted template was the default for its class, the
                                // next one becomes the default, or the default is cleared when
                                // there is none.
                                var newDefTemplateId = objectTypeService.GetNextDefaultTemplateIdForClass(node.lintClassId);
                                if (newDefTemplateId != null)
                                    objectTypeService.SetDefaultTemplateId(node.lintClassId, newDefTemplateId);
                                else
                                    objectTypeService.SetDefaultTemplateId(node.lintClassId, null);
                            }
                            // The delete comes after the default has been reassigned.
                            objectRepository.Delete(tition.ToString());
                            // deleting last template occurence of object type
                            if (objectRepository.GetObjectTypeOccurence(tition, node.lintClassId, Enumerable.Empty<int>(), true) == 0 && !isNotOrg)
                                objectRepository.RemoveObjectType(node.lintClassId);
                            tx.CommitTransaction();
                            // Only templates that reached this point count as deleted; all others
                            // end up in FailedObjectIds below.
                            deletedTemplates.Add(tition);
                        }
                    }
                    catch (SqlException)
                    {
                        // A failed template adds the same warning once and stays out of
                        // deletedTemplates.
                        if (!messageList.Contains(Localization.DeleteObjectTemplatesOccurencesWarning, StringComparer.OrdinalIgnoreCase))
                            messageList.Add(Localization.DeleteObjectTemplatesOccurencesWarning);
                    }
                }

                // When there were templates, every collected message, including trash and license
                // ones, is thrown as InvalidBulkDeleteException, whose FailedObjectIds lists only
                // the templates that were not deleted.
                if (messageList.Any())
                    throw new InvalidBulkDeleteException(string.Join("\r\n", messageList))
                    {
                        FailedObjectIds = templatesToDelete.Except(deletedTemplates)
                    };
            }

            // Without templates, the collected messages are thrown as InvalidOperationException
            // with no id list.
            if (messageList.Any())
                throw new System.InvalidOperationException(string.Join("\r\n", messageList));
        }

        /// <summary>
        /// Delegates to the repository without a rights check.
        /// </summary>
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
        /// Replaces each object in toReplaceIds by replaceWithId or by copies of it. It checks that
        /// all ids exist and that the person has the read right on them, then groups the originals
        /// by parent. For each parent group it places one replacement under that parent, copies
        /// each original's relations onto it, and records which originals it replaced. The first
        /// group gets replaceWithId itself, moved under that parent; later groups get new objects
        /// created from it as a template. It returns false if any relation copy failed.
        /// </summary>
        public bool Replace(IEnumerable<int> toReplaceIds, int replaceWithId, int? moveOriginToId, int personId)
        {
            if (toReplaceIds == null)
                throw new ArgumentNullException(nameof(toReplaceIds), "Parameter '" + nameof(toReplaceIds) + "' cannot be null.");

            List<int> idsToReplace = toReplaceIds.ToList();
            Log.Trace("{ToReplaceIds} {ReplaceWithId} {MoveOriginToId} {PersonId}", string.Join(",", idsToReplace), replaceWithId, moveOriginToId, personId);
            if (objectRepository.GetById(replaceWithId) == null)
                throw new ArgumentException(Localization.ObjectDoesNotExist);
            if (!objectRightService.HasUserObjectRight(personId, replaceWithId, ObjectRight.Right.CanObjectRead))
                throw new UnauthorizedObjectOperationException(Localization.DontHavePermissionToObject);
            foreach (int id in idsToReplace)
            {
                if (objectRepository.GetById(id) == null)
                    throw new ArgumentException(Localization.ObjectDoesNotExist);
                if (!objectRightService.HasUserObjectRight(personId, id, ObjectRight.Right.CanObjectRead))
                    throw new UnauthorizedObjectOperationException(Localization.DontHavePermissionToObject);
            }

            // Example: rows (1→10), (2→10) and (3→20) give {10: [1,2], 20: [3]}.
            var parents = objectRepository.GetParents(idsToReplace)
                .GroupBy(p => p.lintParentNodeId)
                .ToDictionary(g => g.Key, g => g.Select(x => x.lintNodeId).ToList());

            bool firstMove = false;
            int createdId = replaceWithId;
            bool resultState = true;
            var idsReplacedBy = new Dictionary<int, List<int>>();

            foreach (var parentId in parents.Keys)
            {
                // Later groups get a fresh copy of replaceWithId created under their parent, so
                // each parent ends up with its own replacement.
                if (firstMove)
                    createdId = Create(personId, replaceWithId, parentId);
                else
                {
                    try
                    {
                        // The existing replaceWithId is moved under the first group's parent. Move
                        // errors of the listed kinds are swallowed and the relations are still
                        // copied; other exceptions propagate.
                        Move([createdId], parentId, false, callCustomAction: true, rulesConfirmed: false);
                    }
                    catch (Exception ex) when (ex is InvalidOperationException or InvalidMoveException or InvalidBulkMoveException)
                    {
                    }
                    firstMove = true;
                }

                foreach (var id in parents[parentId])
                {
                    // A false result makes the whole call return false but does not stop the
                    // remaining copies.
                    if (!objectRelationService.Copy(id, [createdId], personId))
                        resultState = false;
                }

                // Keyed by replacement id; the spread makes a new list from the group.
                idsReplacedBy[createdId] = [.. parents[parentId]];
            }

            if (moveOriginToId.HasValue)
            {
                // The destination for the originals is checked at this point, after the
                // replacements have been placed and their relations copied.
                if (objectRepository.GetById(moveOriginToId.Value) == null)
                    throw new ArgumentException(Localization.ObjectDoesNotExist);
                if (!objectRightService.HasUserObjectRight(personId, moveOriginToId.Value, ObjectRight.Right.CanObjectRead))
                    throw new UnauthorizedObjectOperationException(Localization.DontHavePermissionToObject);

                // Each original is moved on its own, so a failure of one of the listed kinds does
                // not block the others.
                foreach (var childId in parents.Values.SelectMany(v => v))
                {
                    try
                    {
                        Move([childId], moveOriginToId.Value, false, callCustomAction: true, rulesConfirmed: false);
                    }
                    catch (Exception ex) when (ex is InvalidOperationException or InvalidMoveException or InvalidBulkMoveException)
                    {
                    }
                }
            }
            // History is written for every group, even when some relation copies returned false.
            LogReplacement(
                idsReplacedBy.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.AsEnumerable()),
                personId);

            return resultState;
        }

        /// <summary>
        /// Writes two history rows for each replaced pair: one on the replacement with flag 3334
        /// naming the original by path and name, and one on the original with flag 3333 naming the
        /// replacement. Both objects are loaded here, so the path and name stored are those in
        /// place when logging runs, after any moves in Replace.
        /// </summary>
        public void LogReplacement(Dictionary<int, IEnumerable<int>> idsReplacedBy, int personId)
        {
            foreach (var createdId in idsReplacedBy.Keys)
            {
                tblNode createdObj = objectRepository.GetById(createdId);

                foreach (var originalId in idsReplacedBy[createdId])
                {
                    tblNode originalObj = objectRepository.GetById(originalId);

                    var rplOrigToCrt = new ObjectHistoryModel()
                    {
                        ObjectId = createdId,
                        PersonId = personId,
                        Flags = 3334,
                        OpObjectId = originalId,
                        OpObjectName = originalObj.txtPath + "/" + originalObj.txtName
                    };
                    objectRepository.AddHistory(rplOrigToCrt);

                    var rplCrtOnOrig = new ObjectHistoryModel()
                    {
                        ObjectId = originalId,
                        PersonId = personId,
                        Flags = 3333,
                        OpObjectId = createdId,
                        OpObjectName = createdObj.txtPath + "/" + createdObj.txtName
                    };
                    objectRepository.AddHistory(rplCrtOnOrig);
                }
            }
        }

        /// <inheritdoc/>
        public IEnumerable<int> GetPersonalMonitors(string objectIds)
        {
            Log.Trace("{ObjectIds}", objectIds);
            // A null, empty or whitespace id string returns an empty array without a repository
            // call.
            if (string.IsNullOrWhiteSpace(objectIds))
                return Array.Empty<int>();

            return objectRepository.GetPersonalMonitors(objectIds);
        }

        #endregion

    }
}

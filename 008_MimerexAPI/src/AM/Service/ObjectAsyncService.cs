/*
 * Creates asset objects by copying existing nodes, either from a template, as a duplicate of a
 * whole subtree, or from invoice items, and can then record the result on a ticket. CreateAsync
 * drives each mode through CopySingleObjectAsync or the recursive CopyObjectSubtreeAsync. It then
 * runs one batch step, PostCreateAsync, over every new id; that step refreshes paths, fills
 * sequence-generated property values, updates caches and resets detection profiles. Each single
 * copy runs in its own transaction and checks read rights on the source and create rights on the
 * destination before copying. AddStockingRecap links the new objects to a ticket and writes a
 * summary entry with a capped list of names.
 */
using Mimerex.API.AM.Exceptions;
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Model.CsvImport;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.AI.Service.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Resources;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace Mimerex.API.AM.Service
{
    // the static facade Mimerex.API.AM.ObjectRight stands nearer than the usings above
    using ObjectRight = Mimerex.API.AM.Model.ObjectRight;

    /// <summary>
    /// Service behind IObjectAsyncService; every public method takes the acting person id and
    /// forwards the cancellation token to each asynchronous repository call.
    /// </summary>
    internal class ObjectAsyncService : ServiceBase, IObjectAsyncService
    {
        /// <summary>
        /// Collaborators are set once by the constructor and are not reassigned in the shown code;
        /// the class keeps no other per-call state in fields.
        /// </summary>
        private IDbContext _dbContext;
        private IPersonRepository _personRepository;
        private IObjectRepository _objectRepository;
        private IObjectPropertyRepository _objectPropertyRepository;
        private IObjectRightService _objectRightService;
        private IDetectionRepository _detectionRepository;
        private IObjectPropertyService _objectPropertyService;
        private ICurrentPersonService _currentPersonService;
        private IWebhookService _webhookService;
        private ITicketRelationService _ticketRelationService;
        private IActRepository _actRepository;
        private IAMDocumentService _amDocumentService;
        private IPropertyRepository _propertyRepository;
        private IObjectAIService _objectAIService;

        public ObjectAsyncService(IDbContext dbContext, IPersonRepository personRepository, IObjectRepository objectRepository, IObjectPropertyRepository objectPropertyRepository, IObjectRightService objectRightService, IDetectionRepository detectionRepository, IObjectPropertyService objectPropertyService, ICurrentPersonService currentPersonService, IWebhookService webhookService, ITicketRelationService ticketRelationService, IActRepository actRepository, IAMDocumentService amDocumentService, IPropertyRepository propertyRepository, IObjectAIService objectAIService)
        {
            _dbContext = dbContext;
            _personRepository = personRepository;
            _objectRepository = objectRepository;
            _objectPropertyRepository = objectPropertyRepository;
            _objectRightService = objectRightService;
            _detectionRepository = detectionRepository;
            _objectPropertyService = objectPropertyService;
            _currentPersonService = currentPersonService;
            _webhookService = webhookService;
            _ticketRelationService = ticketRelationService;
            _actRepository = actRepository;
            _amDocumentService = amDocumentService;
            _propertyRepository = propertyRepository;
            _objectAIService = objectAIService;
        }

        /// <summary>
        /// Create object or N copies of object.
        /// </summary>
        /// <param name="model">Model for creation instance(s) of object.</param>
        /// <returns>List of NodeIds of created objects.</returns>
        public async Task<IEnumerable<int>> CreateAsync(ObjectCreationModel model, CancellationToken cancellationToken = default)
        {
            Log.Trace("");
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model), "Object creation model cannot be NULL");
            }
            // Collects the ids in creation order; the same list feeds PostCreateAsync, the invoice
            // document and the ticket recap.
            List<int> newObjects = new List<int>();
            int personId = _currentPersonService.Get().iPersonId;
            // One timestamp is shared by every copy made in this call, so all objects of a batch
            // carry the same creation time.
            DateTime created = DateTime.UtcNow;
            int templateObjectId = model.ObjectId;
            // A missing parent becomes 0, which CopySingleObjectAsync treats as "no parent" and
            // passes to the repository as null.
            int parentObjectId = model.ParentObjectId ?? 0;
            List<int> excludeGeneratingPropertyKindIds = model.ExcludeGeneratingPropertyKindIds;
            int? documentId = null;
            // Runs model.Count times for the template and duplicate modes; in invoice mode this
            // loop creates nothing and the invoice items drive their own loop below.
            for (int i = 0; i < model.Count; i++)
            {
                int createdObjectId = 0;
                if (model.NewObjectType == NewObjectType.FromTemplate)
                {
                    Log.Trace("{PersonId} {TemplateObjectId} {ParentObjectId}", personId, templateObjectId, parentObjectId);
                    int newObjectId = await CopySingleObjectAsync(personId, templateObjectId, parentObjectId, created, cancellationToken);
                    tblNode newObject = await _objectRepository.GetByIdAsync(newObjectId, cancellationToken);
                    // When the copied node has class id 6 (the isNewNodeComputerSet case), the
                    // template's first-level children are copied under it too, but only that one
                    // level.
                    bool isNewNodeComputerSet = newObject.lintClassId == 6;
                    if (isNewNodeComputerSet)
                    {
                        // existOnlyNotDiscarded is false, so discarded children of the template
                        // are copied as well.
                        IEnumerable<int> childIds = _objectRepository.GetFirstLevelChildIds(templateObjectId, existOnlyNotDiscarded: false);
                        foreach (int childId in childIds)
                        {
                            await CopySingleObjectAsync(personId, childId, newObjectId, created, cancellationToken);
                        }
                    }
                    // For class id 6 the alert is calculated over the comma-joined ids that
                    // GetComputerSetIds returns for the new node, otherwise over the single new
                    // id.
                    string objectIds = (isNewNodeComputerSet ? string.Join(",", _objectRepository.GetComputerSetIds(newObjectId)) : newObjectId.ToString());
                    _objectPropertyRepository.CalculateRequiredPropertyAlert(objectIds);
                    _objectPropertyRepository.RecalcObjectNameSubtree(newObjectId);
                    createdObjectId = newObjectId;
                }
                if (model.NewObjectType == NewObjectType.DuplicateExisting)
                {
                    Log.Trace("{PersonId} {TemplateObjectId} {ParentObjectId}", personId, templateObjectId, parentObjectId);
                    // Rejects a copy whose destination parent lies under the source object, which
                    // would otherwise copy a subtree into itself.
                    if (_objectRepository.IsChildOfParent(parentObjectId, templateObjectId))
                    {
                        throw new CopyObjectException(Localization.ObjectCannotBeCopiedToItself);
                    }
                    createdObjectId = await CopyObjectSubtreeAsync(personId, templateObjectId, parentObjectId, created, cancellationToken);
                }
                // Stays 0 when neither branch above ran, so nothing is added for other object
                // types.
                if (createdObjectId != 0)
                {
                    newObjects.Add(createdObjectId);
                }
            }
            // Post-processing runs once for the whole batch after all copies exist; only the
            // template mode passes the caller's excluded property kinds, which are then skipped
            // when sequence values are generated.
            if (model.NewObjectType == NewObjectType.FromTemplate)
            {
                await PostCreateAsync(personId, newObjects, parentObjectId, excludeGeneratingPropertyKindIds, calculateRequiredPropAlert: true, cancellationToken);
            }
            if (model.NewObjectType == NewObjectType.DuplicateExisting)
            {
                await PostCreateAsync(personId, newObjects, parentObjectId, null, calculateRequiredPropAlert: true, cancellationToken);
            }
            if (model.NewObjectType == NewObjectType.FromInvoice)
            {
                Log.Trace("{PersonId} {ParentObjectId}", personId, parentObjectId);
                List<Property> deferredUserProperties = new List<Property>();
                // Each invoice item yields Quantity copies of its template, so an item with
                // Quantity 3 creates three objects, each receiving that item's property values.
                foreach (InvoiceItemToCreate item in model.InvoiceCreationModel.Items)
                {
                    for (int i2 = 0; i2 < item.Quantity; i2++)
                    {
                        int newObjectId = await CopySingleObjectAsync(personId, item.TemplateId, parentObjectId, created, cancellationToken);
                        tblNode newObject = await _objectRepository.GetByIdAsync(newObjectId, cancellationToken);
                        bool isNewNodeComputerSet = newObject.lintClassId == 6;
                        if (isNewNodeComputerSet)
                        {
                            IEnumerable<int> childIds = _objectRepository.GetFirstLevelChildIds(item.TemplateId, existOnlyNotDiscarded: false);
                            foreach (int childId in childIds)
                            {
                                await CopySingleObjectAsync(personId, childId, newObjectId, created, cancellationToken);
                            }
                        }
                        string objectIds = (isNewNodeComputerSet ? string.Join(",", _objectRepository.GetComputerSetIds(newObjectId)) : newObjectId.ToString());
                        _objectPropertyRepository.CalculateRequiredPropertyAlert(objectIds);
                        _objectPropertyRepository.RecalcObjectNameSubtree(newObjectId);
                        newObjects.Add(newObjectId);
                        List<Property> changedProperties = new List<Property>();
                        // Invoice values are applied only to property kinds that the new object's
                        // template defines; ids with no matching kind are ignored.
                        IEnumerable<tblKind> templatePropertiesKindsFromObject = _objectPropertyRepository.GetTemplatePropertiesKindsFromObject(newObjectId);
                        // Any exception while reading or converting a single invoice property is
                        // caught, and the loop moves on to the next property.
                        foreach (InvoiceProperty objectProperty in item.Properties)
                        {
                            try
                            {
                                tblKind kind = templatePropertiesKindsFromObject.Where((tblKind k) => k.intKindId == objectProperty.Id).FirstOrDefault();
                                if (kind != null)
                                {
                                    Property property = _objectPropertyService.LoadByName(kind, newObjectId);
                                    // Inheritable properties are left as copied; only a
                                    // non-inheritable property whose converted value differs and
                                    // whose conversion reported no error is queued as changed.
                                    if (property != null && !property.IsInheritable)
                                    {
                                        // The invoice value is converted with the same routine and
                                        // default settings as CSV import, driven by the kind's
                                        // data type id.
                                        dynamic value = CsvHelpers.ConvertFromCsv(objectProperty.GetValue(), kind.KindDataTypeId, new ImportCsvSettingsInternal(), out var error);
                                        if (property.Value != value && string.IsNullOrEmpty(error))
                                        {
                                            property.Value = value;
                                            changedProperties.Add(property);
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        // The changed properties are saved in one call per object; the deferred
                        // user-type properties found for them are collected across every invoice
                        // object.
                        _objectPropertyService.UpdateForImportCsv(newObjectId, personId, changedProperties);
                        IEnumerable<Property> defferedUserTypeProperties = _objectPropertyService.GetDefferedUserTypeProperties(newObjectId, personId, changedProperties);
                        if (defferedUserTypeProperties.Any())
                        {
                            deferredUserProperties.AddRange(defferedUserTypeProperties);
                        }
                    }
                }
                // Deferred user-type properties are imported once, after every invoice object has
                // been created and updated.
                if (deferredUserProperties.Count > 0)
                {
                    _objectPropertyService.ImportDeferredUserProperties(deferredUserProperties, personId);
                }
                await PostCreateAsync(personId, newObjects, parentObjectId, null, calculateRequiredPropAlert: true, cancellationToken);
                if (model.InvoiceCreationModel.LoadDocument && model.InvoiceCreationModel.DocumentInfo != null)
                {
                    // The document is linked to every object created by this call before it is
                    // created or updated; its id is then passed to the ticket recap.
                    model.InvoiceCreationModel.DocumentInfo.Objects = newObjects;
                    documentId = _amDocumentService.CreateOrUpdate(model.InvoiceCreationModel.DocumentInfo);
                }
            }
            // A ticket id that is null or not positive skips the recap; otherwise every created
            // object is related to that ticket.
            if (model.TicketId.HasValue && model.TicketId.Value > 0)
            {
                await AddStockingRecap(newObjects, model.TicketId.Value, personId, documentId, callCustomAction: true, cancellationToken);
            }
            return newObjects;
        }

        /// <summary>
        /// Relates each node to the ticket and inserts one ticket activity that summarises the
        /// created objects as HTML and as plain text.
        /// </summary>
        public async Task AddStockingRecap(List<int> nodeIds, int ticketId, int createdPersonId, int? documentId, bool callCustomAction, CancellationToken cancellationToken)
        {
            // Caps how many names are listed in the summary; every node is still related to the
            // ticket, whatever the count.
            int shownNodesLimit = 30;
            int nodeCount = nodeIds.Count();
            tPerson systemPerson = _personRepository.GetSystem();
            string html = $"<p><b>{Localization.CreatedObjects} ({nodeCount}):</b></p><ul>";
            string withoutHtml = $"{Localization.CreatedObjects} ({nodeCount}):";
            string waURL = _propertyRepository.WebAppUrl.Value;
            for (int i = 0; i < nodeCount; i++)
            {
                int nodeId = nodeIds[i];
                // The ticket relation is created for each node before the limit check, so nodes
                // past the limit are linked but not named.
                _ticketRelationService.CreateWithObject(ticketId, nodeId, createdPersonId, callCustomAction);
                if (i < shownNodesLimit)
                {
                    tblNode node = await _objectRepository.GetByIdAsync(nodeId, cancellationToken);
                    string url = waURL + "/Object/" + nodeId;
                    // The encoded name goes into both texts, so the plain-text version also
                    // carries HTML-encoded names.
                    string name = HttpUtility.HtmlEncode(node.txtName);
                    html += $"<li><a href='{url}'>{name}</a></li>";
                    withoutHtml = withoutHtml + name + ", ";
                }
            }
            // With 45 nodes, the first 30 are listed and AndXMore is formatted with 45 - 30 = 15.
            if (nodeCount > shownNodesLimit)
            {
                html += string.Format(Localization.AndXMore, nodeCount - shownNodesLimit);
                withoutHtml += string.Format(Localization.AndXMore, nodeCount - shownNodesLimit);
            }
            // The table link filters by the first id only, so nodeIds must hold at least one
            // element.
            html += $"</ul><br><p><a href='{waURL}/Objects/Lists?filterById={nodeIds.First()}'>{Localization.ShowCreatedObjectsInTable}</a></p>";
            withoutHtml += Localization.ShowCreatedObjectsInTable;
            if (documentId.HasValue)
            {
                html += $"<br><p><a href='{waURL}/AMDocument/Index?id={documentId.Value}'>{Localization.ShowLinkedDocument}</a></p>";
                withoutHtml = withoutHtml + " " + Localization.ShowLinkedDocument;
            }
            // The activity is attributed to the system person rather than to createdPersonId, and
            // is created with kind id 8, bNoCharge false and the current UTC time.
            tAct act = new tAct
            {
                dAct = DateTime.UtcNow,
                liActHdTicketId = ticketId,
                liActKindId = 8,
                sAct = Localization.StockingRecap,
                mActNotice = withoutHtml,
                ActHtml = html,
                bNoCharge = false,
                liActFromPersonId = systemPerson.iPersonId,
                sActFrom = systemPerson.sPerson
            };
            act.iActId = _actRepository.Insert(act);
        }

        /// <summary>
        /// Batch post-processing for newly created objects: each step runs over all ids before the
        /// next step starts.
        /// </summary>
        private async Task PostCreateAsync(int personId, IEnumerable<int> newObjectsId, int? parentObjectId, IEnumerable<int> excludeGeneratingPropertyKindIds = null, bool calculateRequiredPropAlert = false, CancellationToken cancellationToken = default)
        {
            IEnumerable<int> templatesIds;
            IEnumerable<int> detectionProfileIds;
            // Paths are refreshed first, one object at a time, before any later step reads them.
            foreach (int id in newObjectsId)
            {
                await _objectRepository.RefreshNodePathAsync(id, cancellationToken);
            }
            // From CreateAsync the value is always present, 0 when the model gives no parent, so
            // this call always runs there.
            if (parentObjectId.HasValue)
            {
                await _objectRepository.SetAsDiscardedAndRemovedByParentAsync(newObjectsId.ToList(), parentObjectId.Value, cancellationToken);
            }
            IEnumerable<int> inTemplates = await _objectRepository.IsInTemplatesSamplesOrPropCategoriesAsync(newObjectsId, cancellationToken);
            // Despite its name, this keeps the ids that are not under templates, samples or
            // property categories; only those receive sequence-generated values.
            templatesIds = newObjectsId.Where((int id) => !inTemplates.Contains(id));
            if (templatesIds.Any())
            {
                await GeneratePropertyValuesFromIdSeqAsync(personId, templatesIds, excludeGeneratingPropertyKindIds, calculateRequiredPropAlert, cancellationToken);
            }
            // Property caches are updated per object subtree after values have been generated, so
            // the cache includes the new sequence values.
            foreach (int id2 in newObjectsId)
            {
                await _objectPropertyRepository.UpdateCacheForSubtreeAsync(id2, cancellationToken);
            }
            // Only objects that the repository reports as having a detection profile get their
            // profiles reset to the default.
            detectionProfileIds = await _objectRepository.GetObjectsWithDetectionProfileAsync(newObjectsId, cancellationToken);
            if (detectionProfileIds.Any())
            {
                await _detectionRepository.SetDetectionProfilesToDefaultAsync(detectionProfileIds, cancellationToken);
            }
            // The AI service is notified of a property change once per new object, after every
            // database step above.
            newObjectsId.ToList().ForEach(_objectAIService.OnObjectPropertyModified);
        }

        /// <summary>
        /// Copy object (ObjectTemplateId) and his child objects to specified destination (ParentNodeId).
        /// </summary>
        /// <param name="personId">Person Id of person responsible for copy.</param>
        /// <param name="templateObjectId">Object id of source.</param>
        /// <param name="parentObjectId">NodeId of destination parent node.</param>
        /// <returns>Id of new node (value from table GCon.Node).</returns>
        private async Task<int> CopyObjectSubtreeAsync(int personId, int templateObjectId, int parentObjectId, DateTime created, CancellationToken cancellationToken = default)
        {
            // Copies depth first: the node itself first, then each first-level child of the source
            // is copied recursively under the new node.
            Log.Trace("{PersonId} {TemplateObjectId} {ParentObjectId} {Created}", new object[4] { personId, templateObjectId, parentObjectId, created });
            int newObjectId = await CopySingleObjectAsync(personId, templateObjectId, parentObjectId, created, cancellationToken);
            // existOnlyNotDiscarded is false, so discarded descendants are copied too;
            // CopySingleObjectAsync passes each source's discarded state on to the copy.
            IEnumerable<int> childrenIds = await _objectRepository.GetFirstLevelChildIdsAsync(templateObjectId, existOnlyNotDiscarded: false, cancellationToken);
            foreach (int childId in childrenIds)
            {
                await CopyObjectSubtreeAsync(personId, childId, newObjectId, created, cancellationToken);
            }
            // Runs after the children are copied, so each node's alert is calculated once its own
            // subtree exists; e.g. a source with two children yields three calculations, children
            // first.
            await _objectPropertyRepository.CalculateRequiredPropertyAlertAsync(newObjectId.ToString(), onlyCheckValue: false, cancellationToken);
            return newObjectId;
        }

        /// <summary>
        /// Copy properties from object to inserted object.
        /// </summary>
        /// <param name="personId">Person Id of person responsible for copy.</param>
        /// <param name="templateObjectId">Object id of source.</param>
        /// <param name="parentObjectId">NodeId of parent node.</param>
        /// <param name="createdDate"></param>
        /// <returns>New NodeId</returns>
        private async Task<int> CopySingleObjectAsync(int personId, int templateObjectId, int parentObjectId, DateTime? createdDate, CancellationToken cancellationToken = default)
        {
            Log.Trace("{PersonId} {TemplateObjectId} {ParentObjectId} {CreatedDate}", new object[4] { personId, templateObjectId, parentObjectId, createdDate });
            // Every step up to CommitTransaction runs inside one transaction; any exception thrown
            // before the commit leaves through the using block without committing.
            using (IConnectionScope connectionScope = _dbContext.GetScope())
            {
                connectionScope.BeginTransaction();
                tblNode parentObject;
                // Without a parent, an empty tblNode is used, whose intNodeId is 0;
                // CopyObjectAddHistoryAsync then records no parent id and writes no entry on a
                // parent.
                if (parentObjectId == 0)
                {
                    parentObject = new tblNode();
                }
                else
                {
                    parentObject = await _objectRepository.GetByIdAsync(parentObjectId, cancellationToken);
                    if (parentObject == null)
                    {
                        throw new ArgumentException(Localization.DestinationObjectDoesNotExist);
                    }
                }
                tblNode templatesRoot = await _objectRepository.GetSpecialObjectByClassIdAsync(ObjectClass.Code.SpecObjTemplate, cancellationToken);
                // Tells whether the destination lies under the special templates object; the flag
                // is passed to CopyAsync so the copy is created as a template there.
                bool isTemplate = await _objectRepository.IsChildOfParentAsync(parentObjectId, templatesRoot.intNodeId, cancellationToken);
                tblNode templateObject = await _objectRepository.GetByIdAsync(templateObjectId, cancellationToken);
                if (templateObject == null)
                {
                    throw new ArgumentException(Localization.ObjectDoesNotExist);
                }
                int userNodeId = await _objectRepository.GetUserNodeIdByPersonIdAsync(personId, cancellationToken);
                // The person must be able to read the source through their user node, and must
                // also hold the create right on the destination; a missing right throws before any
                // copy is made.
                if (!await _objectRightService.CanNodePersonReadAsync(userNodeId, personId, templateObjectId, cancellationToken))
                {
                    throw new UnauthorizedObjectOperationException(Localization.DontHavePermissionToObject);
                }
                if (!_objectRightService.HasUserObjectRight(personId, parentObjectId, ObjectRight.Right.CanObjectCreate))
                {
                    throw new UnauthorizedAccessException(Localization.DontHavePermissionToCreateNewObject);
                }
                // A parent id of 0 is passed as null; the source's discarded state and the shared
                // creation date are carried to the copy.
                int newObjectId = await _objectRepository.CopyAsync(templateObjectId, (parentObjectId != 0) ? new int?(parentObjectId) : null, isTemplate, templateObject.IsDiscarded, createdDate, cancellationToken);
                if (parentObjectId > 0)
                {
                    // Ancestor links are copied from the parent only when there is one; the node
                    // is then added as its own parent in both cases.
                    await _objectRepository.CopyParentsAsync(parentObjectId, newObjectId, cancellationToken);
                }
                await _objectRepository.AddParentToSelfAsync(newObjectId, cancellationToken);
                // The source's own property values are copied first, then inherited properties are
                // inserted for the new node.
                await _objectPropertyRepository.CopyObjectPropertiesAsync(templateObjectId, newObjectId, cancellationToken);
                await _objectPropertyRepository.InsertInheritedPropertiesAsync(newObjectId, cancellationToken);
                // Only for sources with class id 7, the responsible-person property of the new
                // node is set to the node itself.
                if (templateObject.lintClassId == 7)
                {
                    await _objectPropertyRepository.SetPersonResponsibleForAssetOnUserToSelfAsync(newObjectId, cancellationToken);
                }
                await CopyObjectAddHistoryAsync(personId, parentObject, templateObject, newObjectId, cancellationToken);
                await _objectPropertyRepository.UpdateCacheAfterObjectCreatedAsync(newObjectId, cancellationToken);
                // The new node is re-read after the commit; the webhook fires only when that read
                // succeeds, otherwise InvalidOperationException is thrown.
                connectionScope.CommitTransaction();
                tblNode newObject = await _objectRepository.GetByIdAsync(newObjectId, cancellationToken);
                if (newObject != null)
                {
                    _webhookService.WhenObjectCreated(newObjectId);
                    return newObject.intNodeId;
                }
                throw new InvalidOperationException(Localization.ErrorWhileCopyingObject);
            }
        }

        /// <summary>
        /// Fills sequence-driven property values for each given object, skipping any property kinds
        /// in excludePropertyKindIds; null or empty means nothing is skipped.
        /// </summary>
        public async Task GeneratePropertyValuesFromIdSeqAsync(int personId, IEnumerable<int> newObjectsId, IEnumerable<int> excludePropertyKindIds = null, bool calculateRequiredPropAlert = false, CancellationToken cancellationToken = default)
        {
            Log.Trace("{PersonId} {CalculateRequiredPropAlert}", personId, calculateRequiredPropAlert);
            HashSet<int> excludeIds = (((excludePropertyKindIds != null) && excludePropertyKindIds.Any()) ? new HashSet<int>(excludePropertyKindIds) : new HashSet<int>());
            List<ObjectPropertySeqModel> props = new List<ObjectPropertySeqModel>();
            foreach (int nodeId in newObjectsId)
            {
                // The list is reused and cleared per object, so each object's properties come only
                // from its own query.
                props.Clear();
                props.AddRange((await _objectPropertyRepository.GetPropertyAndSeqIdForUpdateAsync(nodeId, cancellationToken)).Where((ObjectPropertySeqModel p) => !excludeIds.Contains(p.KindId)));
                foreach (ObjectPropertySeqModel prop in props)
                {
                    // A value is fetched from each property's sequence, object by object in the
                    // order of newObjectsId, then stored without auto actions and marked as part
                    // of the creation process.
                    string value = await _objectPropertyRepository.GetNextSeqValueAsync(prop.SeqId, cancellationToken);
                    await _objectPropertyService.UpdateValueAutoActionAsync(prop.NodeId, prop.KindId, personId, value, AssetAutoAction.AutoActionTypes.None, withOtherActions: false, isFromCreationProcess: true, cancellationToken);
                }
            }
            if (props.Any() && calculateRequiredPropAlert)
            {
                // The alert is recalculated for all given objects at once; ids 12 and 15 are
                // passed as "12,15".
                await _objectPropertyRepository.CalculateRequiredPropertyAlertAsync(string.Join(',', newObjectsId), onlyCheckValue: false, cancellationToken);
            }
        }

        /// <summary>
        /// Writes history entries for a copy: one on the new object that names its parent, and one
        /// on the parent that names the copied object.
        /// </summary>
        private async Task CopyObjectAddHistoryAsync(int personId, tblNode parentObj, tblNode templateObj, int newObjectId, CancellationToken cancellationToken = default)
        {
            Log.Trace("{PersonId} {NewObjectId}", personId, newObjectId);
            // The operation object name joins the parent's path and name with "/"; with no parent
            // both are null, so the name is just "/".
            await _objectRepository.AddHistoryAsync(new ObjectHistoryModel
            {
                ObjectId = newObjectId,
                PersonId = personId,
                Flags = 1280,
                OpObjectId = ((parentObj.intNodeId != 0) ? new int?(parentObj.intNodeId) : ((int?)null)),
                OpObjectName = parentObj.txtPath + "/" + parentObj.txtName
            }, cancellationToken);
            // The parent gets its own entry, with flag value 1024 and the template's name, only
            // when a real parent exists.
            if (parentObj.intNodeId > 0)
            {
                await _objectRepository.AddHistoryAsync(new ObjectHistoryModel
                {
                    ObjectId = parentObj.intNodeId,
                    PersonId = personId,
                    Flags = 1024,
                    OpObjectId = newObjectId,
                    OpObjectName = templateObj.txtName
                }, cancellationToken);
            }
        }

        /// <summary>
        /// Gets object with permission controll. 
        /// </summary>
        /// <returns>Object or Exception when no permission </returns>
        public async Task<tblNode> GetByIdAsync(int personId, int objectId, CancellationToken cancellationToken)
        {
            // Checks read permission through the person's user node before loading, so an
            // unauthorised caller gets UnauthorizedObjectOperationException and never the object.
            Log.Trace("{PersonId} {ObjectId}", personId, objectId);
            int userNodeId = await _objectRepository.GetUserNodeIdByPersonIdAsync(personId, cancellationToken);
            if (!await _objectRightService.CanNodePersonReadAsync(userNodeId, personId, objectId, cancellationToken))
            {
                throw new UnauthorizedObjectOperationException(Localization.DontHavePermissionToObject);
            }
            return await _objectRepository.GetByIdAsync(objectId, cancellationToken);
        }
    }
}

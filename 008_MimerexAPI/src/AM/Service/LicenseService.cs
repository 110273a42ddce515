/*
 * Manages software licenses: it validates and saves license records, and it assigns, edits, moves,
 * releases and deletes license items on computers and users. It also handles sharing, relations
 * between licenses, and automatic assignment and release. Almost every public operation first
 * calls CheckModuleActivated and then a per-person right check. The right checks are cached
 * through CacheUtil under keys built from the license or organization and the person id. Each
 * write opens a connection scope from dbContext, begins a transaction, calls SetContextInfo so the
 * repository knows the acting person, runs its repository calls and then commits. AutoAssign works
 * in three passes. It builds queues of license capacity per product and centre, matches product
 * installations against the queue heads, and then writes the chosen items through the repository.
 */
using Mimerex.API.AM.Exceptions;
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Resources;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using Mimerex.Global;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.API.AM.Service
{
    /// <summary>
    /// Keeps no per-call data in fields. Every field is a collaborator set once in the constructor,
    /// so each method reads current data from the repositories. The only reuse between calls comes
    /// from the cached right checks.
    /// </summary>
    internal class LicenseService : ServiceBase, ILicenseService
    {
        /// <summary>
        /// Each write method wraps its repository calls between BeginTransaction and
        /// CommitTransaction on a scope taken from this context.
        /// </summary>
        private readonly IDbContext dbContext;
        /// <summary>
        /// Supplies the fallback person id whenever a person id argument is null. In Assign it is
        /// also used when the argument is zero or negative.
        /// </summary>
        private readonly ICurrentPersonService currentPersonService;
        private readonly IObjectRepository objectRepository;
        private readonly ILicenseRepository licenseRepository;
        private readonly ILicenseItemRepository licenseItemRepository;
        /// <summary>
        /// Used only to read the system person's id. That person skips the manage check in Move,
        /// DeleteAssignment and Release, and AutoRelease passes it to every release it makes.
        /// </summary>
        private readonly IPersonRepository personRepository;
        /// <summary>
        /// Used only for the global asset-administrator role check. That role lets a person pass
        /// without the per-license repository right queries.
        /// </summary>
        private readonly IPersonRightsService personRightsService;
        /// <summary>
        /// Its RemoveSpecialInstallation is called before a license item is assigned in Assign and
        /// before a sharing is stored in Share.
        /// </summary>
        private readonly IInstallationRepository installationRepository;
        private readonly IActivationKeyService activationKeyService;
        /// <summary>
        /// Only used by AutoAssign, to log a failed installation query for one license before it
        /// moves on to the next.
        /// </summary>
        private readonly ITenantLogService tenantLogService;

        /// <summary>
        /// Only stores the injected collaborators; all work happens in the methods.
        /// </summary>
        public LicenseService(
              IDbContext dbContext
            , ICurrentPersonService currentPersonService
            , IObjectRepository objectRepository
            , ILicenseRepository licenseRepository
            , ILicenseItemRepository licenseItemRepository
            , IPersonRepository personRepository
            , IPersonRightsService personRightsService
            , IInstallationRepository installationRepository
            , IActivationKeyService activationKeyService
            , ITenantLogService tenantLogService)
        {
            this.dbContext = dbContext;
            this.currentPersonService = currentPersonService;
            this.objectRepository = objectRepository;
            this.licenseRepository = licenseRepository;
            this.licenseItemRepository = licenseItemRepository;
            this.personRepository = personRepository;
            this.personRightsService = personRightsService;
            this.installationRepository = installationRepository;
            this.activationKeyService = activationKeyService;
            this.tenantLogService = tenantLogService;
        }

        /// <summary>
        /// Validates and saves one new assignment. The assignment object is changed in place:
        /// NodeId may be redirected to a user or computer, and LicensesCount is raised to at least
        /// 1 before saving. When isSample is true, the module check and the manage check are
        /// skipped here. The flag is also passed to GetById and RemoveSharing, which skip their own
        /// checks as well.
        /// </summary>
        public void Assign(tblLicHistItem assignment, int currentPersonId = 0, bool isSample = false)
        {
            Log.Trace("{LintLicHistId} {NodeId} {LicensesCount} {CurrentPersonId} {IsSample}", assignment.lintLicHistId, assignment.NodeId, assignment.LicensesCount, currentPersonId, isSample);

            if (isSample == false)
            {
                CheckModuleActivated();
            }

            // A positive currentPersonId is used as given. For example, the default 0 or a value
            // of -1 falls back to the current person's id.
            int personId = currentPersonId > 0 ? currentPersonId : this.currentPersonService.Get().iPersonId;
            // HasModifyRights is called directly rather than through the cached
            // CanUserManageLicense, so this call is not served from the cache. It runs even for
            // samples, but its result does not matter when isSample is true.
            if (!HasModifyRights(assignment.lintLicHistId, personId) && !isSample)
            {
                throw new UnauthorizedAccessException($"User with ID {personId} does not have permission to manage license with ID {assignment.lintLicHistId}.");
            }

            if (assignment.lintLicHistId < 1)
            {
                throw new ArgumentOutOfRangeException($"License ID {assignment.lintLicHistId} must be greater than 1.");
            }
            // A null string passes these length checks, because null?.Length gives null and a
            // lifted comparison with null is false.
            if (assignment.txtDepartment?.Length > 255)
            {
                throw new InvalidPropertyException("Property txtDepartment - string is longer than 255 characters.");
            }

            if (assignment.ActivationKey?.Length > 1024)
            {
                throw new InvalidPropertyException("Property ActivationKey - string is longer than 1024 characters.");
            }
            if (assignment.txtInventoryNum?.Length > 255)
            {
                throw new InvalidPropertyException("Property txtInventoryNum - string is longer than 255 characters.");
            }

            // GetById throws LicenseNotFoundException for a missing license. Unless isSample is
            // set, it also throws UnauthorizedAccessException when the person lacks read rights.
            tblLicHist license = this.GetById(assignment.lintLicHistId, personId, isSample);
            // EditAssignment passes the id of the edited item as the third argument of
            // GetAssigned, while a new assignment passes 0.
            if (license.MultiAssign == false && assignment.NodeId != null)
            {
                // only one assignment for given node
                if (this.licenseItemRepository.GetAssigned(assignment.lintLicHistId, (int)assignment.NodeId, 0) != null)
                {
                    throw new LicenseAlreadyAssignedException($"License with ID {assignment.lintLicHistId} is already assigned to object with ID {assignment.NodeId}.");
                }
            }

            // The free-count limit applies to license types other than 2 and 3. For example, with
            // 3 free licenses a request for 5 is rejected and a request for 3 passes. The
            // comparison uses LicensesCount as the caller sent it, before it is raised to 1 below.
            if (license.LicTypeId != 2 && license.LicTypeId != 3 && assignment.LicensesCount > this.licenseRepository.GetFreeLicensesCount(assignment.lintLicHistId)) // 2 = Unlimited
            {
                throw new LicenseInvalidPropertyValueException("The number of available licenses has been exceeded. Remove computers/users that have exceeded the number of available licenses.", LicenseInvalidPropertyValueException.LicenseProperty.AvailableLicensesExceeded);
            }

            if (assignment.NodeId != null)
            {
                // node keeps the originally requested object, even if NodeId is redirected in the
                // steps that follow.
                tblNode node = this.objectRepository.GetById(assignment.NodeId.Value);

                // if given node is not user, but licence is per user, assign to user that owns the device
                if (license.LicKindId == 2 && node.lintClassId != 7) // Per User
                {
                    int userId = this.objectRepository.ClosestParentOfType(assignment.NodeId.Value, 7);
                    if (userId > 0)
                    {
                        assignment.NodeId = userId;
                    }
                    else
                    {
                        throw new LicenseRelationConditionViolatedException(Localization.LicensePerUserCannotBeAssignedBecauseItIsNotAssignedToUser);
                    }
                }

                // if given node is computer set, assign to first computer inside
                if (node.lintClassId == 6) // ComputerSet
                {
                    // GetAllChildrenComputers takes its ids as a string, so the single node id is
                    // converted with ToString. ReleaseAllObject passes its caller's string
                    // straight through.
                    int firstComputerId = this.objectRepository.GetAllChildrenComputers(assignment.NodeId.Value.ToString()).FirstOrDefault();
                    if (firstComputerId > 0)
                    {
                        assignment.NodeId = firstComputerId;
                    }
                    else
                    {
                        throw new LicenseRelationConditionViolatedException(Localization.LicenseCannotBeAssignedToComputerSetWithoutComputer);
                    }
                }

                // After any redirection, a license of any kind other than 2 must end on a
                // computer. A user node with a kind-1 license is therefore rejected here.
                if (license.LicKindId != 2 && !this.objectRepository.IsComputer(assignment.NodeId.Value))
                {
                    throw new LicenseInvalidPropertyValueException("Invalid combination of quantity unit and object type", LicenseInvalidPropertyValueException.LicenseProperty.QuantityUnitAndObjectTypeCombination);
                }
            }

            // A zero or negative count is stored as 1, for example -3 becomes 1. Positive counts
            // are kept.
            assignment.LicensesCount = assignment.LicensesCount < 1 ? 1 : assignment.LicensesCount;
            using (IConnectionScope scope = this.dbContext.GetScope())
            {
                scope.BeginTransaction();

                // The person is set on the repository inside the open scope, before any write.
                this.SetContextInfo(personId);

                if (assignment.NodeId != null)
                {
                    // Removes any sharing of the license's product to the target node before the
                    // item is written. personId and isSample are forwarded, so the right check
                    // inside RemoveSharing applies to the same person and is skipped for samples.
                    this.RemoveSharing(license.lintProductId, (int)assignment.NodeId, personId, isSample);
                    this.installationRepository.RemoveSpecialInstallation(license.lintProductId, (int)assignment.NodeId);
                }

                this.licenseRepository.Assign(assignment);

                // Runs after the item is written and inside the same transaction, for the license
                // the item belongs to.
                this.licenseRepository.UpdateProductCoverage(assignment.lintLicHistId);

                scope.CommitTransaction();
            }
        }

        /// <summary>
        /// Overwrites the editable fields of an existing item found by intLicHistItemId. When no
        /// item has that id, the method returns without writing and without error. GetById runs
        /// before the module check, and it reads the license as the current person. The manage
        /// check then uses the license of the stored item.
        /// </summary>
        public void EditAssignment(tblLicHistItem assignment)
        {
            int licenseId = assignment.lintLicHistId;
            tblLicHist license = this.GetById(licenseId);

            this.CheckModuleActivated();

            // The edited item's own id is passed, so that item is not reported against its own
            // node.
            if (!license.MultiAssign && assignment.NodeId != null)
            {
                // only one assignment for given node
                if (this.licenseItemRepository.GetAssigned(assignment.lintLicHistId, (int)assignment.NodeId, assignment.intLicHistItemId) != null)
                {
                    throw new LicenseAlreadyAssignedException($"License with ID {assignment.lintLicHistId} is already assigned to object with ID {assignment.NodeId}.");
                }
            }

            tblLicHistItem lic = this.licenseItemRepository.GetById(assignment.intLicHistItemId);

            if (lic != null)
            {
                if (!this.CanUserManageLicense(lic.lintLicHistId))
                {
                    throw new UnauthorizedAccessException($"User with ID {this.currentPersonService.Get()?.iPersonId} does not have permission to manage license with ID {lic.lintLicHistId}.");
                }

                // Only these fields and LicensesCount are copied. lintLicHistId is not copied, so
                // an edit keeps the item on its stored license.
                lic.txtMemo = assignment.txtMemo;
                lic.txtDepartment = assignment.txtDepartment;
                lic.txtInventoryNum = assignment.txtInventoryNum;
                lic.ActivationKey = assignment.ActivationKey;
                lic.NodeId = assignment.NodeId;

                lic.LicensesCount = assignment.LicensesCount;

                // A set ExternalObjectId is cleared on every edit. The old id is kept so the
                // external object can be checked for removal once the item no longer refers to it.
                int? oldExternalObjectId = null;
                if (lic.ExternalObjectId != null)
                {
                    oldExternalObjectId = lic.ExternalObjectId;
                    lic.ExternalObjectId = null;
                }

                using (IConnectionScope scope = this.dbContext.GetScope())
                {
                    scope.BeginTransaction();

                    this.SetContextInfo();
                    this.licenseItemRepository.Edit(lic);

                    // Called after Edit has saved the item without the reference, within the same
                    // transaction.
                    if (oldExternalObjectId != null)
                    {
                        this.licenseItemRepository.RemoveExternalObjectIfNotUsed((int)oldExternalObjectId);
                    }

                    scope.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// objectIds is passed as-is to GetAllChildrenComputers. Every license item found on each
        /// returned computer goes through Release(tblLicHistItem), which leaves type-4 licenses
        /// untouched. The counts it returns are not used.
        /// </summary>
        public void ReleaseAllObject(string objectIds)
        {
            Log.Trace("{ObjectIds}", objectIds);

            this.CheckModuleActivated();

            int[] ids = this.objectRepository.GetAllChildrenComputers(objectIds).ToArray();

            foreach (int id in ids)
            {
                IEnumerable<tblLicHistItem> licenses = this.licenseRepository.GetByObjectId(id);

                foreach (tblLicHistItem instalace in licenses)
                {
                    this.Release(instalace);
                }
            }
        }

        /// <summary>
        /// Moves an item to another object and/or cost center. Items of type-4 licenses, and of
        /// licenses whose kind is neither 1 nor 2, are left unchanged without an error. The system
        /// person skips the manage check.
        /// </summary>
        public void Move(int licItemId, int? targetObjectId = null, string targetCostCenter = null)
        {
            Log.Trace("{LicItemId} {TargetObjectId} {TargetCostCenter}", licItemId, targetObjectId, targetCostCenter);

            this.CheckModuleActivated();

            tblLicHistItem licitem = licenseItemRepository.GetById(licItemId);
            tblLicHist license = this.licenseRepository.GetById(licitem.lintLicHistId);

            // XRegistration licenses and licenses other than per device/per user cannot be moved
            if (license.LicTypeId == 4 || license.LicKindId != 1 && license.LicKindId != 2)
            {
                return;
            }

            // SYSTEM person - f.e. instalations/computers import
            int personId = this.currentPersonService.Get().iPersonId;
            int system = personRepository.GetSystem().iPersonId;
            if (personId != system)
            {
                if (!this.CanUserManageLicense(licitem.lintLicHistId))
                {
                    throw new UnauthorizedAccessException($"User with ID {personId} does not have permission to manage license with ID {licitem.lintLicHistId}.");
                }
            }

            // Only a non-null target is checked, with item id 0. Any existing item of this license
            // on the target blocks the move, and MultiAssign is not consulted.
            if (targetObjectId != null && this.licenseItemRepository.GetAssigned(license.intLicHistId, (int)targetObjectId, 0) != null)
            {
                throw new LicenseAlreadyAssignedException($"License with ID {license.intLicHistId} is already assigned to object with ID {(int)targetObjectId}.");
            }

            using (IConnectionScope scope = this.dbContext.GetScope())
            {
                scope.BeginTransaction();

                this.SetContextInfo(personId);

                // A null target is sent to the repository as 0.
                this.licenseItemRepository.Move(licItemId, personId, targetObjectId ?? 0, targetCostCenter);

                scope.CommitTransaction();
            }
        }

        /// <summary>
        /// Deletes one item. A null personId skips the right check, and SetContextInfo then falls
        /// back to the current person. The system person's id also skips the check.
        /// </summary>
        public void DeleteAssignment(int licItemId, int? personId = null)
        {
            Log.Trace("{LicItemId} {PersonId}", licItemId, personId);

            this.CheckModuleActivated();

            tblLicHistItem licitem = licenseItemRepository.GetById(licItemId);

            if (personId != null && personId != personRepository.GetSystem().iPersonId && !CanUserManageLicense(licitem.lintLicHistId, personId))
            {
                throw new UnauthorizedAccessException($"User with ID {personId} does not have permission to manage license with ID {licitem.lintLicHistId}.");
            }

            using (IConnectionScope scope = this.dbContext.GetScope())
            {
                scope.BeginTransaction();

                this.SetContextInfo(personId);

                licenseItemRepository.DeleteAssignment(licItemId);

                scope.CommitTransaction();
            }
        }

        /// <summary>
        /// Releases one item inside its own transaction and returns the value from
        /// Release(tblLicHistItem), which is 0 for type-4 licenses. A null personId or the system
        /// person's id skips the manage check.
        /// </summary>
        public int Release(int licItemId, int? personId = null)
        {
            Log.Trace("{LicItemId} {PersonId}", licItemId, personId);

            this.CheckModuleActivated();

            tblLicHistItem lic = licenseItemRepository.GetById(licItemId);

            if (personId != null && personId != personRepository.GetSystem().iPersonId && !CanUserManageLicense(lic.lintLicHistId, personId))
            {
                throw new UnauthorizedAccessException($"User with ID {personId} does not have permission to manage license with ID {lic.lintLicHistId}.");
            }

            int result = 0;

            using (IConnectionScope scope = this.dbContext.GetScope())
            {
                scope.BeginTransaction();

                this.SetContextInfo(personId);

                // The item overload runs the module check again and loads the license to test its
                // type.
                result = this.Release(lic);

                scope.CommitTransaction();
            }

            return result;
        }

        /// <summary>
        /// Permanently deletes every license of the product in one transaction. Each license must
        /// pass the manage check for the current person and must have an InvalidatedDate. The first
        /// license that fails throws before CommitTransaction is reached.
        /// </summary>
        public void DeleteByProductId(int productId)
        {
            Log.Trace("{ProductId}", productId);
            this.CheckModuleActivated();

            IEnumerable<tblLicHist> licenses = licenseRepository.GetByProductId(productId);

            int currentPersonId = currentPersonService.Get().iPersonId;

            using (IConnectionScope scope = dbContext.GetScope())
            {
                scope.BeginTransaction();

                foreach (tblLicHist license in licenses)
                {
                    if (license is null || !CanUserManageLicense(license.intLicHistId, currentPersonId))
                    {
                        throw new LicenseUnauthorizedAccessException($"User with ID {currentPersonId} does not have permission to manage license with ID {license.intLicHistId}.");
                    }

                    // Only a license that has been invalidated, meaning InvalidatedDate is set,
                    // may be deleted here.
                    if (!license.InvalidatedDate.HasValue)
                    {
                        throw new InvalidOperationException($"License cannot be permanently deleted.");
                    }

                    licenseRepository.Delete(license.intLicHistId);
                }

                scope.CommitTransaction();
            }
        }

        /// <summary>
        /// Type-4 licenses are never released and yield 0. For any other type, the repository's
        /// Release result for the item is returned unchanged. AutoRelease adds these values into
        /// its total.
        /// </summary>
        public int Release(tblLicHistItem lic)
        {
            Log.Trace("");

            this.CheckModuleActivated();

            tblLicHist license = this.licenseRepository.GetById(lic.lintLicHistId);
            if (license.LicTypeId == 4)
            {
                return 0;
            }

            return this.licenseRepository.Release(lic.intLicHistItemId);
        }

        /// <summary>
        /// Only the module check is done here. The object id string, person and date go straight to
        /// the repository, without a scope opened in this method.
        /// </summary>
        public void InvalidateAllObjectOem(string objectIds, int personId, DateTime date)
        {
            Log.Trace("{ObjectIds} {PersonId} {Date}", objectIds, personId, date);
            this.CheckModuleActivated();
            this.licenseRepository.InvalidateOemLicences(objectIds, personId, date);
        }

        /// <summary>
        /// A missing license raises ArgumentException. Otherwise count is written as given, with
        /// the context set to the current person.
        /// </summary>
        public void UpdateCount(int licId, int count)
        {
            Log.Trace("{LicId} {Count}", licId, count);
            this.CheckModuleActivated();

            tblLicHist license = this.licenseRepository.GetById(licId) ?? throw new ArgumentException($"License with ID {licId} not exists.");
            license.LicenseCount = count;

            using (IConnectionScope scope = this.dbContext.GetScope())
            {
                scope.BeginTransaction();

                this.SetContextInfo();
                this.licenseRepository.Update(license);

                scope.CommitTransaction();
            }
        }

        /// <summary>
        /// Write methods call this right after BeginTransaction so the repository records who
        /// acted. A null argument means the current person.
        /// </summary>
        public void SetContextInfo(int? personId = null)
        {
            Log.Trace("{PersonId}", personId);
            int computedPersonId = personId ?? this.currentPersonService.Get().iPersonId;
            this.licenseRepository.SetContextInfo(computedPersonId);
        }

        /// <summary>
        /// Matches product installations against available license capacity and creates or reuses
        /// items, returning how many were written. A slot is a (license id, item id) pair: item id
        /// 0 stands for spare capacity of the license itself, and a non-zero id stands for an
        /// existing item. The first pass fills queues of slots, the second picks at most one slot
        /// per computer and license, and the third writes the picks.
        /// </summary>
        public int AutoAssign(int? computerId, int? licenseId, int? personId)
        {
            Log.Trace("{ComputerId} {LicenseId} {PersonId}", computerId, licenseId, personId);
            this.CheckModuleActivated();

            // Both arguments may be null. Only setting both is rejected.
            if (computerId != null && licenseId != null)
            {
                throw new ArgumentException("Either computerId or licenseId must be set.");
            }

            // When personId is null, no context is set by this method.
            if (personId != null)
            {
                this.licenseRepository.SetContextInfo(personId.Value);
            }

            IEnumerable<AutoAssignedLicense> licenses = this.licenseRepository.GetLicensesToAssign(licenseId);

            // When there is nothing to assign, 0 is returned before any installation lookup.
            if (!licenses.Any())
            {
                return 0;
            }

            // Maps each slot to its Cnt. The check below treats -1 as unlimited and any value of 0
            // or less as exhausted.
            Dictionary<KeyValuePair<int, int>, int> itemOrLicenseRemainingCount = [];
            // Maps (ProductId, Centre) to its slots in the order the repository returned them. The
            // head of each queue is the slot offered first.
            Dictionary<KeyValuePair<int, string>, Queue<KeyValuePair<int, int>>> licensesQueues = [];
            // Maps LicHistId to its product ids. The inner dictionary serves as a set, and its
            // values are always true.
            Dictionary<int, Dictionary<int, bool>> licenseHistIdProduct = [];
            Dictionary<int, string> licenseFilterById = [];
            Dictionary<int, string> licenseOrganizationById = [];
            foreach (AutoAssignedLicense license in licenses)
            {
                // A row repeated with the same (LicHistId, ItemId) overwrites the count and is
                // queued a second time.
                KeyValuePair<int, int> item = new(license.LicHistId, license.ItemId);
                itemOrLicenseRemainingCount[item] = license.Cnt;

                // Set product queues by product and centre (by priority)
                KeyValuePair<int, string> key = new(license.ProductId, license.Centre);
                if (!licensesQueues.ContainsKey(key))
                {
                    licensesQueues[key] = new Queue<KeyValuePair<int, int>>();
                }
                licensesQueues[key].Enqueue(item);

                // Set product ids for computing installations
                if (!licenseHistIdProduct.TryGetValue(license.LicHistId, out Dictionary<int, bool>? dic))
                {
                    licenseHistIdProduct.Add(license.LicHistId, new Dictionary<int, bool> { { license.ProductId, true } });
                }
                else if (!dic.ContainsKey(license.ProductId))
                {
                    licenseHistIdProduct[license.LicHistId][license.ProductId] = true;
                }

                // Set filters
                if (!licenseFilterById.ContainsKey(license.LicHistId))
                {
                    licenseFilterById[license.LicHistId] = license.AutoAssignFilter;
                }
                licenseOrganizationById[license.LicHistId] = license.LicOrganization;
            }

            Dictionary<KeyValuePair<int, int>, KeyValuePair<int, int>> installationLicenseItem = []; // installations with their matched license
            Dictionary<int, Queue<KeyValuePair<int, int>>> computersQueues = []; // ready to assign items per computer (by priority)
            Dictionary<KeyValuePair<int, int>, int> computerItemRank = []; // exists only combinations that we want assign
            foreach (KeyValuePair<int, Dictionary<int, bool>> license in licenseHistIdProduct)
            {
                int licHistId = license.Key;
                string filter = licenseFilterById[licHistId];

                // All products of one license are queried in a single call, using that license's
                // filter and organization.
                int[] productIds = [.. license.Value.Select(p => p.Key)];
                IEnumerable<ProductInstallation> computersInstallations;
                try
                {
                    computersInstallations = licenseRepository.GetProductsInstallations(productIds, computerId, filter, licenseOrganizationById[licHistId]);
                }
                catch (Exception e)
                {
                    tenantLogService.GetDiagnosticsLogger().Error(e, "License error in automatic assignment filter.");
                    continue;
                }

                foreach (ProductInstallation installation in computersInstallations)
                {
                    int objectId = installation.ObjectId;
                    int productId = installation.ProductId;
                    string centre = installation.Centre;

                    // The exact (product, centre) queue is tried first. If it is missing and the
                    // installation has a centre, the (product, null) queue is used instead. For
                    // example, centre A with only a null-centre queue uses that queue. An
                    // installation with a null or empty centre and no exact queue is skipped.
                    KeyValuePair<int, string> priceCentre = new(productId, centre);
                    if (!licensesQueues.ContainsKey(priceCentre))
                    {
                        if (string.IsNullOrEmpty(priceCentre.Value))
                        {
                            continue;
                        }

                        priceCentre = new(productId, null);
                        if (!licensesQueues.ContainsKey(priceCentre))
                        {
                            continue;
                        }
                    }

                    // Each (object, product) pair receives at most one slot. This also holds for
                    // pairs marked through a sibling product of an already chosen license, below.
                    KeyValuePair<int, int> installationProduct = new(objectId, productId);
                    if (installationLicenseItem.ContainsKey(installationProduct))
                    {
                        continue;
                    }

                    // Peek leaves the head in place. It is removed only once an existing item is
                    // used or a license-level count reaches 0.
                    KeyValuePair<int, int> item = licensesQueues[priceCentre].Peek();
                    KeyValuePair<int, int> key = new(objectId, item.Key);
                    // The key is (object, license), so a computer gets at most one slot per
                    // license, and the first slot reached wins.
                    if (computerItemRank.ContainsKey(key))
                    {
                        continue; // Other items/license item from product with equal or better priority is already selected for installation
                    }

                    // The pick is recorded only when the slot still has capacity. A count of -1
                    // always passes.
                    if (itemOrLicenseRemainingCount[item] > 0 || itemOrLicenseRemainingCount[item] == -1)
                    {
                        if (!computersQueues.ContainsKey(objectId))
                        {
                            computersQueues.Add(objectId, new Queue<KeyValuePair<int, int>>());
                        }

                        computersQueues[objectId].Enqueue(item);
                        // computerItemRank holds the chosen item id for each (object, license),
                        // and the write pass below reads it.
                        computerItemRank[key] = item.Value;
                    }

                    // If item covers the given license then decrement its count
                    if (item.Value != 0) // licItemId
                    {
                        licensesQueues[priceCentre].Dequeue();
                        if (licensesQueues[priceCentre].Any() == false)
                        {
                            // Empty queues are removed. Later installations with that key then
                            // fall back to the null-centre queue or are skipped.
                            licensesQueues.Remove(priceCentre);
                        }
                    }
                    else // licId
                    {
                        if (itemOrLicenseRemainingCount[item] > 0)
                        {
                            itemOrLicenseRemainingCount[item]--;
                        }

                        if (itemOrLicenseRemainingCount[item] == 0)
                        {
                            licensesQueues[priceCentre].Dequeue();
                            if (licensesQueues[priceCentre].Any() == false)
                            {
                                licensesQueues.Remove(priceCentre);
                            }
                        }
                    }

                    // Set license item for every product in license
                    foreach (KeyValuePair<int, bool> licenseProduct in licenseHistIdProduct[item.Key])
                    {
                        KeyValuePair<int, int> installationKey = new(objectId, licenseProduct.Key);
                        installationLicenseItem[installationKey] = item;
                    }
                }
            }

            if (personId == null)
            {
                _ = personRepository.GetSystem().iPersonId;
            }

            int count = 0;
            // Picks are written in dictionary order. The loop ends at the first pick whose license
            // reports 0 or fewer free licenses, and the picks after it are not written in this
            // call.
            foreach (KeyValuePair<KeyValuePair<int, int>, int> installation in computerItemRank)
            {
                int objectId = installation.Key.Key;
                int licHistId = installation.Key.Value;
                int itemId = installation.Value;

                if (this.licenseRepository.GetFreeLicensesCount(licHistId) <= 0)
                {
                    break;
                }

                // Item id 0 creates a new item for the object. A returned id of 0 means nothing
                // was created, and the pick is neither counted nor linked.
                if (itemId == 0)
                {
                    // Create item
                    itemId = this.licenseRepository.AutoAssignNewItem((int)licHistId, (int)objectId);
                    if (itemId == 0)
                    {
                        continue;
                    }

                    count++;
                }
                else
                {
                    // A result of 0 from reusing an existing item is treated as not assigned, and
                    // that pick is skipped.
                    if (this.licenseRepository.AutoAssignExistingItem((int)itemId, (int)objectId) == 0)
                    {
                        continue;
                    }

                    count++;
                }

                // Reached only for picks that were written, using the new or existing item id.
                this.licenseRepository.AssignItemToPreviousLicenseVersions((int)itemId);
            }

            return count;
        }

        /// <summary>
        /// Releases items in three passes, all run as the system person: items whose software is
        /// uninstalled, items that no longer match their license's filter, and items whose
        /// assignment on a package has ended. The personId argument is only logged. The result is
        /// the sum of the Release return values, and type-4 licenses add 0.
        /// </summary>
        public int AutoRelease(int? computerId = null, int? licenseId = null, int? personId = null)
        {
            Log.Trace("{ComputerId} {LicenseId} {PersonId}", computerId, licenseId, personId);
            this.CheckModuleActivated();

            if (computerId != null && licenseId != null)
            {
                throw new ArgumentException("Either computerId or licenseId must be set.");
            }

            // Release items with uninstalled software
            IEnumerable<int> licItemIdsToRelease = this.licenseRepository.GetUninstalledProducts(computerId, licenseId);

            int count = 0;
            foreach (int licItemId in licItemIdsToRelease)
            {
                count += this.Release(licItemId, this.personRepository.GetSystem().iPersonId);
            }

            // Release items that are not matched by filters in their licenses
            IEnumerable<AutoAssignedLicense> res = this.licenseRepository.GetLicensesWithFilter(licenseId, computerId);

            // ToDictionary throws ArgumentException if the repository returns the same LicHistId
            // twice.
            Dictionary<int, string?> licenseIdToFilter = res.ToDictionary(l => l.LicHistId, l => l.AutoAssignFilter);

            foreach (KeyValuePair<int, string?> licenseIdAndFilter in licenseIdToFilter)
            {
                // For each license, its stored filter selects the items that no longer match, and
                // each of those is released.
                licItemIdsToRelease = this.licenseRepository.GetItemsOutsideFilter(licenseIdAndFilter.Key, licenseIdAndFilter.Value);
                foreach (int licItemId in licItemIdsToRelease)
                {
                    count += this.Release(licItemId, this.personRepository.GetSystem().iPersonId);
                }
            }

            // Release items whose assignment on package has ended
            licItemIdsToRelease = this.licenseRepository.GetItemsWhereAssignOnPackEnded(computerId, licenseId);
            foreach (int licItemId in licItemIdsToRelease)
            {
                count += this.Release(licItemId, this.personRepository.GetSystem().iPersonId);
            }

            return count;
        }

        /// <summary>
        /// Delegates directly to the repository, without a module check or right check.
        /// </summary>
        public int GetAssignedLicensesCount(int licenseId)
        {
            return this.licenseRepository.GetAssignedLicensesCount(licenseId);
        }

        /// <summary>
        /// Validates a license, then creates it when intLicHistId is 0 or updates the stored record
        /// otherwise. The manage right is checked for the OrganizationNodeId in the argument. The
        /// id of the created or updated license is returned.
        /// </summary>
        public int CreateOrUpdate(tblLicHist license)
        {
            Log.Trace("{TxtLicName} {LicKindId} {LicTypeId}", license.txtLicName, license.LicKindId, license.LicTypeId);
            this.CheckModuleActivated();

            if (!this.CanUserManageLicenseForOrganization(license.OrganizationNodeId))
            {
                throw new LicenseUnauthorizedAccessException($"User with ID {this.currentPersonService.Get()?.iPersonId} has no rights to modify license in this organization.");
            }

            // Applies to every type, including type 2, whose stored count on update is set to 1.
            if (license.LicenseCount < 1)
            {
                throw new LicenseInvalidPropertyValueException("The total number of licences must be whole positive number.", LicenseInvalidPropertyValueException.LicenseProperty.LicenseCountAssigned);
            }

            // Uses a strict comparison, so equal start and expiry dates pass.
            if (license.dteDate > license.dteDateExpire)
            {
                throw new LicenseInvalidPropertyValueException("The license expiration date must be set before the expiration date.", LicenseInvalidPropertyValueException.LicenseProperty.ExpireBeforeValid);
            }

            if (string.IsNullOrEmpty(license.txtLicName) || license.txtLicName.Length > 255)
            {
                throw new LicenseInvalidPropertyValueException("The license name is empty or has more than 255 characters.", LicenseInvalidPropertyValueException.LicenseProperty.LicenseName);
            }

            if (license.LicTypeId == 4 && license.LicKindId == 2) // XRegistration per user
            {
                throw new LicenseInvalidPropertyValueException("Invalid combination of license type and quantity unit.", LicenseInvalidPropertyValueException.LicenseProperty.LicenseTypeAndQuantityUnitCombination);
            }

            // On create, CreatedDate is set in UTC and the creator is the current person. Coverage
            // is computed with the new id in the same transaction.
            if (license.intLicHistId == 0)
            {
                int id = 0;
                using (IConnectionScope scope = this.dbContext.GetScope())
                {
                    scope.BeginTransaction();

                    this.SetContextInfo();

                    license.CreatedDate = DateTime.UtcNow;
                    license.CreatedPersonId = currentPersonService.Get().iPersonId;

                    id = this.licenseRepository.Create(license);

                    this.licenseRepository.UpdateProductCoverage(id);

                    scope.CommitTransaction();
                }
                return id;
            }
            else
            {
                // The stored record is loaded and the listed fields are copied onto it. Fields not
                // copied, such as CreatedDate, CreatedPersonId and lintProductId, keep their
                // stored values.
                tblLicHist upd = this.licenseRepository.GetById(license.intLicHistId);

                int assigned = this.licenseRepository.GetAssignedLicensesCount(license.intLicHistId);

                // Changing per user mode is not allowed if at least one assignment exists
                if (upd.LicKindId == 2 && license.LicKindId != 2 && assigned > 0)
                {
                    throw new LicenseInvalidPropertyValueException("Quantity type cannot be changed from per user after license is already assigned.", LicenseInvalidPropertyValueException.LicenseProperty.PerUserAssigned);
                }

                // Changing between per device/per processor is allowed
                if (upd.LicKindId == 1 || upd.LicKindId == 4)
                {
                    if (license.LicKindId != 1 && license.LicKindId != 4 && assigned > 0)
                    {
                        throw new LicenseInvalidPropertyValueException("Quantity type cannot be changed from per device/per processor after license is already assigned.", LicenseInvalidPropertyValueException.LicenseProperty.PerProcessorAssigned);
                    }
                }

                // Validity of license count cannot be changed
                // For registrations and unlimited licenses it is not possible to change the count at all
                if (license.LicTypeId != 2 && license.LicTypeId != 3 && license.LicenseCount < assigned)
                {
                    throw new LicenseInvalidPropertyValueException($"The total number of licences cannot be changed. The value must not be less than the number of licenses currently assigned ({assigned}).", LicenseInvalidPropertyValueException.LicenseProperty.LicenseCountAssigned);
                }

                upd.txtLicName = license.txtLicName;
                upd.LicTypeId = license.LicTypeId;
                upd.LicKindId = license.LicKindId;
                upd.LicenseCount = license.LicTypeId == 2 ? 1 : license.LicenseCount; // unlimited license has 1 license, does not have LicenseCount input in UI
                upd.dteDate = license.dteDate;
                upd.dteDateExpire = license.dteDateExpire;
                upd.dteUpgradeTo = license.dteUpgradeTo;
                upd.OrganizationNodeId = license.OrganizationNodeId;
                upd.txtDepartment = license.txtDepartment;
                upd.txtActivationKey = license.txtActivationKey;
                upd.txtInventoryNum = license.txtInventoryNum;
                upd.UId = license.UId;
                upd.txtMemo = license.txtMemo;

                upd.CoverPackPartsWithoutPackageInstalled = license.CoverPackPartsWithoutPackageInstalled;
                upd.MultiAssign = license.MultiAssign;
                upd.NoProductInstallation = license.NoProductInstallation;

                // Auto-assign settings are not applicable to some license configurations
                if (license.LicKindId == 2 || license.LicKindId == 5 || license.LicTypeId == 4)
                {
                    upd.AutoAssign = false;
                    upd.AutoAssignNow = false;
                    upd.AutoAssignFilter = null;
                }
                else
                {
                    upd.AutoAssign = license.AutoAssign;
                    upd.AutoAssignNow = license.AutoAssignNow;
                    upd.AutoAssignFilter = license.AutoAssign ? license.AutoAssignFilter : null;
                }

                using (IConnectionScope scope = this.dbContext.GetScope())
                {
                    scope.BeginTransaction();

                    this.SetContextInfo();
                    this.licenseRepository.Update(upd);

                    scope.CommitTransaction();
                }
                return license.intLicHistId;
            }
        }

        /// <summary>
        /// When isSample is true, both the module check and the read check are skipped. Both a null
        /// result and a record with intLicHistId 0 are treated as not found.
        /// </summary>
        public tblLicHist GetById(int id, int? currentPersonId = null, bool isSample = false)
        {
            if (isSample == false)
            {
                this.CheckModuleActivated();
            }

            if (!this.CanUserReadLicense(id, currentPersonId) && !isSample)
            {
                throw new UnauthorizedAccessException($"User with ID {this.currentPersonService.Get()?.iPersonId} has no rights to read this license.");
            }

            tblLicHist license = this.licenseRepository.GetById(id);

            if (license is null || license.intLicHistId == 0)
            {
                throw new LicenseNotFoundException($"License with ID {id} not found.");
            }

            return license;
        }

        /// <summary>
        /// The result is cached per license and person, for example under
        /// SoftwareLicense_12_Person_5_modify, with a lifetime argument of 5. A rights change is
        /// therefore seen only once the cached entry is created again.
        /// </summary>
        public bool CanUserManageLicense(int licenseId, int? personId = null)
        {
            int pId = personId ?? this.currentPersonService.Get().iPersonId;
            return CacheUtil.GetOrCreateCachedItem($"SoftwareLicense_{licenseId}_Person_{pId}_modify", () => this.HasModifyRights(licenseId, pId), 5);
        }

        /// <summary>
        /// A null nodeId formats as an empty string in the key, giving
        /// SoftwareLicenseForOrganization__Person_5_modify.
        /// </summary>
        public bool CanUserManageLicenseForOrganization(int? nodeId, int? personId = null)
        {
            int pId = personId ?? this.currentPersonService.Get().iPersonId;
            return CacheUtil.GetOrCreateCachedItem($"SoftwareLicenseForOrganization_{nodeId}_Person_{pId}_modify", () => this.HasModifyRightsForOrganization(nodeId, pId), 5);
        }

        /// <summary>
        /// The word Any and the read or manage suffix keep these keys apart from the per-license
        /// keys.
        /// </summary>
        public bool UserHasRightToReadAnyLicense(int? personId = null)
        {
            int pId = personId ?? this.currentPersonService.Get().iPersonId;
            return CacheUtil.GetOrCreateCachedItem($"SoftwareLicense_Any_Person_{pId}_read", () => this.HasAnyReadRights(pId), 5);
        }

        public bool CanUserReadLicense(int licenseId, int? personId = null)
        {
            int pId = personId ?? this.currentPersonService.Get().iPersonId;
            return CacheUtil.GetOrCreateCachedItem($"SoftwareLicense_{licenseId}_Person_{pId}_read", () => this.HasReadRights(licenseId, pId), 5);
        }

        public bool CanUserManageAnyLicense(int? personId = null)
        {
            int pId = personId ?? this.currentPersonService.Get().iPersonId;
            return CacheUtil.GetOrCreateCachedItem($"SoftwareLicense_Any_Person_{pId}_manage", () => this.HasAnyModifyRights(pId), 5);
        }

        /// <summary>
        /// HaveGlobalRole is queried first, even when the module is inactive. The module must be
        /// active in every case, and asset administrators skip the per-license repository query.
        /// </summary>
        private bool HasModifyRights(int id, int personId)
        {
            bool hasAssetAdminRole = this.personRightsService.HaveGlobalRole(personId, RoleBehavior.BehaviorId.AssetAdministrators, true);

            return this.IsSAMActivated() &&
                        (hasAssetAdminRole || this.licenseRepository.CanUserManageLicense(id, personId));
        }

        /// <summary>
        /// Same pattern as HasModifyRights, with the repository query made per organization node.
        /// </summary>
        private bool HasModifyRightsForOrganization(int? nodeId, int personId)
        {
            bool hasAssetAdminRole = this.personRightsService.HaveGlobalRole(personId, RoleBehavior.BehaviorId.AssetAdministrators, true);

            return this.IsSAMActivated() &&
                        (hasAssetAdminRole || this.licenseRepository.CanUserManageLicenseForOrganization(nodeId, personId));
        }

        /// <summary>
        /// Same pattern, with the read query instead of the modify query.
        /// </summary>
        private bool HasReadRights(int id, int personId)
        {
            bool hasAssetAdminRole = this.personRightsService.HaveGlobalRole(personId, RoleBehavior.BehaviorId.AssetAdministrators, true);

            return this.IsSAMActivated() &&
                        (hasAssetAdminRole || this.licenseRepository.CanUserReadLicense(id, personId));
        }

        /// <summary>
        /// If the license's own lintProductId already equals productId, only ProductNotes on that
        /// record changes. Otherwise the repository's AddOrUpdateProduct handles the mapping.
        /// Coverage is recalculated in the same transaction. Null notes are allowed, and notes
        /// longer than 255 characters throw without a parameter name.
        /// </summary>
        public void AddOrUpdateProduct(int licenseId, int productId, string? notes)
        {
            CheckModuleActivated();

            if (!this.CanUserManageLicense(licenseId))
            {
                throw new UnauthorizedAccessException($"User with ID {this.currentPersonService.Get()?.iPersonId} does not have permission to manage license with ID {licenseId}.");
            }

            if (notes?.Length > 255)
            {
                throw new ArgumentOutOfRangeException();
            }

            using (var scope = dbContext.GetScope())
            {
                scope.BeginTransaction();

                SetContextInfo();

                var existingMapping = licenseRepository.GetById(licenseId);
                if (existingMapping != null && existingMapping.lintProductId == productId)
                {
                    existingMapping.ProductNotes = notes;
                    licenseRepository.Update(existingMapping);
                }
                else
                {
                    licenseRepository.AddOrUpdateProduct(licenseId, productId, notes);
                }

                licenseRepository.UpdateProductCoverage(licenseId);

                scope.CommitTransaction();
            }
        }

        /// <summary>
        /// A negative relationTypeId means the relation is stored backward, with the ends swapped
        /// and the type negated. For example, source 10, target 20 and type -3 become begin 20, end
        /// 10 and type 3. The duplicate, one-to-many and cycle checks run in that order on the
        /// normalized values, each given relation.id, which is 0 for a new relation.
        /// </summary>
        public void AddOrUpdateRelation(int sourceLicenseId, int targetLicenseId, int relationTypeId, int relationId = 0)
        {
            CheckModuleActivated();

            if (!CanUserManageLicense(sourceLicenseId))
            {
                throw new UnauthorizedAccessException($"User with ID {this.currentPersonService.Get()?.iPersonId} does not have permission to manage license with ID {sourceLicenseId}.");
            }

            if (targetLicenseId == 0)
            {
                throw new LicenseRelationConditionViolatedException(Localization.FillTheEndOfTheRelation);
            }

            if (sourceLicenseId == targetLicenseId)
            {
                throw new LicenseRelationConditionViolatedException(Localization.TheLicenseCannotContainABindingToItself);
            }

            int currentPersonId = currentPersonService.Get().iPersonId;
            bool isBackward = relationTypeId < 0;

            LicHistRelation relation = new()
            {
                BeginLicHistId = isBackward ? targetLicenseId : sourceLicenseId,
                EndLicHistId = isBackward ? sourceLicenseId : targetLicenseId,
                id = relationId,
                ModifiedByPersonId = currentPersonId,
                ModifiedDate = DateTime.Now,
                LicHistRelationTypeId = isBackward ? -relationTypeId : relationTypeId
            };

            if (licenseRepository.RelationIsDuplicit(relation.id, relation.BeginLicHistId, relation.EndLicHistId, relation.LicHistRelationTypeId))
            {
                throw new LicenseRelationConditionViolatedException(Localization.RelationAlreadyExists);
            }

            if (licenseRepository.RelationIsOneToMany(relation.id, relation.BeginLicHistId, relation.EndLicHistId, relation.LicHistRelationTypeId))
            {
                var relationName = licenseRepository.GetRelationNames(relation.BeginLicHistId, relation.EndLicHistId, relation.LicHistRelationTypeId);
                // The five names from GetRelationNames are passed to the localized template in
                // this order.
                throw new LicenseRelationConditionViolatedException(
                    string.Format(
                        Localization.LicenseRelationCannotBeCreatedDueToOneToManyCondition,
                        [
                            relationName.BeginLicHistName,
                            relationName.BeginRelationName,
                            relationName.EndLicHistName,
                            relationName.RelationFullName,
                            relationName.EndRelationName
                        ]
                    )
                );
            }

            if (licenseRepository.RelationIsCycle(relation.id, relation.BeginLicHistId, relation.EndLicHistId, relation.LicHistRelationTypeId))
            {
                throw new LicenseRelationConditionViolatedException(Localization.LicenseRelationCannotBeCreatedDueToCyclicCondition);
            }

            using (var scope = dbContext.GetScope())
            {
                scope.BeginTransaction();

                SetContextInfo();

                // A positive relationId updates that relation. Zero or a negative value adds a new
                // one.
                if (relationId > 0)
                {
                    licenseRepository.UpdateRelation(relation.id, relation.BeginLicHistId, relation.EndLicHistId, relation.LicHistRelationTypeId, currentPersonId);
                }
                else
                {
                    licenseRepository.AddRelation(relation.BeginLicHistId, relation.EndLicHistId, relation.LicHistRelationTypeId, currentPersonId);
                }

                scope.CommitTransaction();
            }
        }

        /// <summary>
        /// A missing relation raises InvalidOperationException. The removal runs without a scope
        /// opened in this method.
        /// </summary>
        public void RemoveRelation(int sourceLicenseId, int relationId)
        {
            CheckModuleActivated();

            if (!CanUserManageLicense(sourceLicenseId))
            {
                throw new UnauthorizedAccessException($"User with ID {this.currentPersonService.Get()?.iPersonId} does not have permission to manage license with ID {sourceLicenseId}.");
            }

            LicHistRelation? relation = licenseRepository.GetRelation(relationId);
            if (relation is null)
            {
                throw new InvalidOperationException(Localization.RelationDoesNotExists);
            }

            licenseRepository.RemoveRelation(relation);
        }

        /// <summary>
        /// Same pattern as the other right checks, answering whether the person may modify at least
        /// one license.
        /// </summary>
        private bool HasAnyModifyRights(int personId)
        {
            bool hasAssetAdminRole = this.personRightsService.HaveGlobalRole(personId, RoleBehavior.BehaviorId.AssetAdministrators, true);

            return this.IsSAMActivated() &&
                       (hasAssetAdminRole || this.licenseRepository.UserHasRightToModifyAnyLicense(personId));
        }

        /// <summary>
        /// Same pattern, answering whether the person may read at least one license.
        /// </summary>
        private bool HasAnyReadRights(int personId)
        {
            bool hasAssetAdminRole = this.personRightsService.HaveGlobalRole(personId, RoleBehavior.BehaviorId.AssetAdministrators, true);

            return this.IsSAMActivated() &&
                        (hasAssetAdminRole || this.licenseRepository.UserHasRightToReadAnyLicense(personId));
        }

        /// <summary>
        /// If a sharing already exists for this product and object, only its license object and
        /// note are updated, and no items are released. Otherwise, in one transaction, each item of
        /// the product on the computer is released, then any special installation is removed, and
        /// then the sharing is stored.
        /// </summary>
        public void Share(int productId, int objectId, int licenseObjectId, string note)
        {
            Log.Trace("{ProductId} {ObjectId} {LicenseObjectId} {Note}", productId, objectId, licenseObjectId, note);
            this.CheckModuleActivated();

            if (this.licenseRepository.GetSharedLicense(productId, objectId) != null) // Update exist sharing
            {
                this.licenseRepository.UpdateSharing(productId, objectId, licenseObjectId, note);
                return;
            }

            tblLicTrans shareInfo = new()
            {
                lintProductId = productId,
                NodeId = objectId,
                LicNodeId = licenseObjectId,
                txtDesc = note
            };

            using (IConnectionScope scope = this.dbContext.GetScope())
            {
                scope.BeginTransaction();

                IEnumerable<tblLicHistItem> installations = licenseItemRepository.GetByProductFromComputer(objectId, productId);
                foreach (tblLicHistItem instalace in installations)
                {
                    // Release(int) is called with a null personId, so its manage check is skipped.
                    // It opens and commits its own scope inside this one.
                    this.Release(instalace.intLicHistItemId);
                }

                this.installationRepository.RemoveSpecialInstallation(productId, objectId);

                this.licenseRepository.Share(shareInfo);

                scope.CommitTransaction();
            }
        }

        /// <summary>
        /// A null currentPersonId makes CanUserManageAnyLicense check the current person. isSample
        /// skips both the module check and the right check.
        /// </summary>
        public void RemoveSharing(int productId, int objectId, int? currentPersonId = null, bool isSample = false)
        {
            Log.Trace("{ProductId} {ObjectId} {CurrentPersonId} {IsSample}", productId, objectId, currentPersonId, isSample);

            if (isSample == false)
            {
                this.CheckModuleActivated();
            }

            if (!this.CanUserManageAnyLicense(currentPersonId) && !isSample)
            {
                throw new UnauthorizedAccessException($"User with ID {this.currentPersonService.Get()?.iPersonId} does not have permission to manage licenses.");
            }

            this.licenseRepository.RemoveSharing(productId, objectId);
        }

        public tblLicTrans? GetSharedLicense(int productId, int objectId)
        {
            Log.Trace("{ProductId} {ObjectId}", productId, objectId);
            this.CheckModuleActivated();

            // Any read right on licenses is enough. No check is tied to a specific license.
            if (!this.UserHasRightToReadAnyLicense())
            {
                throw new UnauthorizedAccessException($"User with ID {this.currentPersonService.Get()?.iPersonId} does not have permission to read licenses.");
            }

            return this.licenseRepository.GetSharedLicense(productId, objectId);
        }

        /// <summary>
        /// Most public methods call this first. Assign, GetById and RemoveSharing skip it when
        /// isSample is true.
        /// </summary>
        private void CheckModuleActivated()
        {
            Log.Trace("");

            if (!this.IsSAMActivated())
            {
                throw new UnauthorizedAccessException("SoftwareAssetManagement module is not activated.");
            }
        }

        /// <summary>
        /// This call is not cached here. Inside the cached right checks, its result is cached
        /// together with the right.
        /// </summary>
        private bool IsSAMActivated()
        {
            return this.activationKeyService.IsModuleActivated(ModuleInfo.ModuleId.SoftwareAssetManagement);
        }

        /// <summary>
        /// This and the remaining methods only trace and delegate to a repository, without calling
        /// CheckModuleActivated or any right check.
        /// </summary>
        public IEnumerable<tblLicHistItem> GetValidItems(int licenseId)
        {
            Log.Trace("{LicenseId}", licenseId);
            return this.licenseRepository.GetValidItems(licenseId);
        }

        public tblLicHistItem? GetItemById(int licenseItemId)
        {
            Log.Trace("{LicenseItemId}", licenseItemId);
            return this.licenseItemRepository.GetById(licenseItemId);
        }

        public IEnumerable<tblLicHist> GetLicensesToAssignNow()
        {
            Log.Trace("");
            return this.licenseRepository.GetLicensesToAssignNow();
        }

        public void DisableAutoAssignNow(int licenseId)
        {
            Log.Trace("{LicenseId}", licenseId);
            this.licenseRepository.DisableAutoAssignNow(licenseId);
        }

        public bool AutoAssignLicenseExists()
        {
            Log.Trace("");
            return this.licenseRepository.AutoAssignLicenseExists();
        }
    }
}

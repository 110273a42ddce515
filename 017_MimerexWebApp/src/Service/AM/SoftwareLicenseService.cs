/*
 * Handles software licenses by combining permission checks, transactions and two repositories.
 * Write methods mostly check License.CanUserManage first. They then open a connection scope, begin
 * a transaction, call UtilsService.SetContextInfo and run repository or License calls before
 * committing. Product coverage is recomputed after product changes. Read methods mostly forward to
 * SoftwareLicenseRepository or LicenseRepository. The async count methods return 0 for
 * non-positive ids without a query, and organization rights are cached per person and per modify
 * flag.
 */
using Mimerex.API.AM;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.AM.Licenses;
using Mimerex.WebApp.Models.AM.SoftwareLicenses;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.AM
{
    public class SoftwareLicenseService : ISoftwareLicenseService
    {
        private readonly ISoftwareLicenseRepository SoftwareLicenseRepository;
        private readonly IProductService ProductService;
        private readonly IUtilsService UtilsService;
        private readonly ILicenseRepository LicenseRepository;
        public SoftwareLicenseService(ISoftwareLicenseRepository softwareLicenseRepository, IProductService productService, IUtilsService utilsService, ILicenseRepository licenseRepository)
        {
            SoftwareLicenseRepository = softwareLicenseRepository;
            ProductService = productService;
            UtilsService = utilsService;
            LicenseRepository = licenseRepository;
        }
        /// <summary>
        /// Adds or updates each product from the comma-separated Products string with the same
        /// notes, but only if the user can manage the license; otherwise nothing happens. No
        /// transaction scope is opened around the loop.
        /// </summary>
        public void AddProducts(SoftwareLicenseAddProductsModel model)
        {
            if (License.CanUserManage(model.SoftwareLicenseId))
            {
                foreach (int productId in model.Products!.ToIntList(','))
                {
                    License.AddOrUpdateProduct(model.SoftwareLicenseId, productId, model.Notes);
                }
            }
        }
        /// <summary>
        /// Saves a license and carries its changes into its assignments. The auto-assign flag is
        /// true only when automatic assignment is newly switched on. For an edit, stored AutoAssign
        /// false with model true gives true, while stored true with model true gives false. For a
        /// new license, the flag simply equals AutomaticAssignment.
        /// </summary>
        public void CreateOrUpdate(SoftwareLicenseEditModel model)
        {
            tblLicHist licenseOldValues = new tblLicHist();
            bool hasAutoAssignBehaviorChanged = false;
            bool isEdit = false;
            if (model.Id != null)
            {
                licenseOldValues = License.GetById((int)model.Id!);
                hasAutoAssignBehaviorChanged = !licenseOldValues.AutoAssign && model.AutomaticAssignment;
                isEdit = true;
            }
            else
            {
                hasAutoAssignBehaviorChanged = model.AutomaticAssignment;
            }
            tblLicHist dbLicense = model.ToDbModel();
            dbLicense.OrganizationNodeId = model.OrganizationNode;
            dbLicense.AutoAssignNow = hasAutoAssignBehaviorChanged;

            // The license row is saved before the transaction opens, and the returned id replaces
            // model.Id, so a new license has its id for the custom columns and the later updates.
            model.Id = License.CreateOrUpdate(dbLicense);
            // Custom columns of a new record start with id 0 and are bound to the license id
            // before their values are written.
            if (model.CustomCols.Id == 0)
            {
                model.CustomCols.Id = (int)model.Id!;
            }
            // Custom column values and all assignment updates below commit or fail together in
            // this one transaction.
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();
                UtilsService.SetContextInfo(null);
                model.CustomCols.UpdateValues();
                // licenseOldValues holds a loaded row only on edits, hence the isEdit guard. When
                // an edited license moves away from kind 5, its assignment count is set to one.
                if (isEdit && licenseOldValues.LicKindId == 5 && dbLicense.LicKindId != licenseOldValues.LicKindId) {
                    SoftwareLicenseRepository.SetLicenseAssignmentCountToOne((int)model.Id!);
                }

                // update software license relation fields in license relation assignments
                if (isEdit)
                {
                    // Each of these updates runs only when requested, and each passes the
                    // previously stored value alongside the new one.
                    if (model.ChangeActivationKeyInAssignments == true || model.ChangeCostCenterInAssignments == true)
                    {
                        // update activation key in all license relation assignments
                        if (model.ChangeActivationKeyInAssignments == true)
                        {
                            SoftwareLicenseRepository.UpdateLicenseItemsActivationKey((int)model.Id!, licenseOldValues.txtActivationKey, model.ActivationKey);
                        }
                        // update cost center in all license relation assignments
                        if (model.ChangeCostCenterInAssignments == true)
                        {
                            SoftwareLicenseRepository.UpdateLicenseItemsCostCenter((int)model.Id!, licenseOldValues.txtDepartment, model.CostCenter);
                        }
                    }
                }
                // Runs only on an edit where automatic assignment was just enabled, and marks the
                // license's existing assignment items as auto-assigned.
                if (isEdit && hasAutoAssignBehaviorChanged) {
                    SoftwareLicenseRepository.SetAllLicHistItemsToAutoAssigned((int)model.Id!);
                }

                scope.CommitTransaction();
            }
        }
        /// <summary>
        /// Deletes each license the user may manage, each in its own transaction, and then removes
        /// its related licenses through RemoveRelation. Licenses the user can't manage are skipped.
        /// Returns null when nothing was skipped, which includes an empty id list; otherwise it
        /// returns a result with NotDeleted set. Example: for ids {3, 8} where only 3 is
        /// manageable, 3 is deleted and NotDeleted is true.
        /// </summary>
        public SoftwareLicenseDeleteResult Delete(IEnumerable<int> ids)
        {
            SoftwareLicenseDeleteResult deleteResult = new SoftwareLicenseDeleteResult();
            bool anyLicesesWereNotDeleted = false;
            foreach (int i in ids)
            {
                if (License.CanUserManage(i))
                {
                    using (ScopeInfo scope = ConnectionScope.Get())
                    {
                        scope.BeginTransaction();
                        UtilsService.SetContextInfo();
                        SoftwareLicenseRepository.Delete(i, PersonPrincipal.CurrentPersonId);
                        // Related licenses are read after the delete, inside the same transaction,
                        // and passed as relation ids to RemoveRelation, which checks manage rights
                        // again.
                        var licensesDependentOnDeletedLicense = SoftwareLicenseRepository.GetRelatedLicenses(i);
                        RemoveRelation(i, licensesDependentOnDeletedLicense);
                        scope.CommitTransaction();
                    }
                }
                else
                {
                    deleteResult.NotDeleted = true;
                    anyLicesesWereNotDeleted = true;
                }
            }
            if (!anyLicesesWereNotDeleted)
            {
                return null!;
            }
            return deleteResult;
        }
        /// <summary>
        /// Parses AssignmentsIdsString into AssignmentsIds and applies one bulk edit to each listed
        /// assignment inside a single transaction. Only fields whose Enabled flag is set are
        /// overwritten, so a disabled field keeps each assignment's own value.
        /// </summary>
        public void EditAssignmentMulti(AssignLicenseMultiEditModel model)
        {
            model.AssignmentsIds = model.AssignmentsIdsString!.ToIntList(',');
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();
                UtilsService.SetContextInfo();
                foreach (int id in model.AssignmentsIds)
                {
                    var assignment = License.GetItemById(id);
                    if (model.NoteEnabled)
                    {
                        assignment.txtMemo = model.Note;
                    }
                    if (model.CostCenterEnabled)
                    {
                        assignment.txtDepartment = model.CostCenter;
                    }
                    if (model.InventoryNumberEnabled)
                    {
                        assignment.txtInventoryNum = model.InventoryNumber;
                    }
                    License.EditAssignment(assignment);
                }
                scope.CommitTransaction();
            }
        }
        public int GetAssignedLicesesCount(int id)
        {
            return SoftwareLicenseRepository.GetAssignedLicesesCount(id);
        }
        public tblLicHistItem GetAssignmentById(int assignmentId)
        {
            return SoftwareLicenseRepository.GetAssignmentById(assignmentId);
        }
        /// <summary>
        /// Ids of 0 or below return 0 without a query; the documents, products and related-licenses
        /// counts use the same guard.
        /// </summary>
        public async Task<int> GetAssignmentRowsCountAsync(int id, CancellationToken cancellationToken = default)
        {
            if (id <= 0)
            {
                return 0;
            }
            return await SoftwareLicenseRepository.GetAssignmentRowsCountAsync(id, cancellationToken);
        }
        public IEnumerable<tblLicHistItem> GetAssignments(IEnumerable<int> assignmentsIds)
        {
            return SoftwareLicenseRepository.GetAssignments(assignmentsIds);
        }
        /// <summary>
        /// Free seats are the total count minus the assigned count when the license is valid, and 0
        /// otherwise. Example: CountTotal 10 with 7 assigned gives 3, and with 12 assigned it gives
        /// -2, since no lower bound is applied.
        /// </summary>
        public int GetAvailableCount(SoftwareLicenseModel model)
        {
            int assignedLicesesCount = GetAssignedLicesesCount(model.Id);
            int availableCount = model.Valid ? model.CountTotal - assignedLicesesCount : 0;
            return availableCount;
        }
        public async Task<int> GetDocumentsCountAsync(int id, CancellationToken cancellationToken = default)
        {
            if (id <= 0)
            {
                return 0;
            }
            return await SoftwareLicenseRepository.GetDocumentsCountAsync(id, PersonPrincipal.CurrentPersonId, cancellationToken);
        }
        public IEnumerable<int> GetOrganizationsUserHasRightsTo(bool modify)
        {
            string keySuffix = modify ? "modify" : "read";
            // The cache key includes both the modify flag and the current person id, so read
            // lists, modify lists and different users each get their own entry.
            return CacheUtil.GetOrCreateCachedItem($"Organization_user_has_read_rights_to_{modify}_{PersonPrincipal.CurrentPersonId}", () => OrganizationUserHasRightsTo(modify), 5);
        }
        public LicDowngrade GetLinkedProduct(int licenseId, int productId)
        {
            return SoftwareLicenseRepository.GetLinkedProduct(licenseId, productId);
        }
        public async Task<int> GetProductsCountAsync(int id, CancellationToken cancellationToken = default)
        {
            if (id <= 0)
            {
                return 0;
            }
            return await SoftwareLicenseRepository.GetProductsCountAsync(id, cancellationToken);
        }
        public bool IsActivationKeyAlreadyUsed(int licenseId, int? assignmentId, string activationKey)
        {
            return SoftwareLicenseRepository.IsActivationKeyAlreadyUsed(licenseId, assignmentId, activationKey);
        }
        public bool IsAssignedToSameObject(int licenseId)
        {
            return SoftwareLicenseRepository.IsAssignedToSameObject(licenseId);
        }
        /// <summary>
        /// Removes products only when the user can manage the license and at least one id is given.
        /// The removals share one transaction, and coverage is recomputed once after the commit,
        /// outside that transaction.
        /// </summary>
        public void RemoveProducts(int softwareLicenseId, IEnumerable<int> productIds)
        {
            if (License.CanUserManage(softwareLicenseId) && productIds.Any())
            {
                using (ScopeInfo scope = ConnectionScope.Get())
                {
                    scope.BeginTransaction();
                    UtilsService.SetContextInfo();
                    foreach (int productId in productIds)
                    {
                        SoftwareLicenseRepository.RemoveProduct(softwareLicenseId, productId);
                    }
                    scope.CommitTransaction();
                }
                LicenseRepository.UpdateProductCoverage(softwareLicenseId);
            }
        }
        /// <summary>
        /// AM admins get the repository's answer. Other users see the field only when they hold
        /// modify rights to more than one organization, so a null list or a single organization
        /// hides it. Example: modify rights to organizations {2, 9} give true.
        /// </summary>
        public bool ShowOrganizationField()
        {
            if (PersonPrincipal.CurrentPerson.IsAMAdmin())
            {
                return SoftwareLicenseRepository.ShowOrganizationField();
            }
            IEnumerable<int> organizaionsUserHasRightsTo = GetOrganizationsUserHasRightsTo(true);
            if (organizaionsUserHasRightsTo == null)
            {
                return false;
            }
            return organizaionsUserHasRightsTo.Count() > 1;
        }
        /// <summary>
        /// Sends autocomplete to the repository query for activation key, cost centre or inventory
        /// number; any other field type returns null.
        /// </summary>
        public IEnumerable<dynamic> SuggestFormFieldValue(PropertyFieldType fieldType, string query, int? licenseId)
        {
            switch (fieldType)
            {
                case PropertyFieldType.ActivationKey:
                    return SoftwareLicenseRepository.SuggestActivationKey(query, licenseId);
                case PropertyFieldType.CostCentre:
                    return SoftwareLicenseRepository.SuggestCostCentre(query);
                case PropertyFieldType.InventoryNum:
                    return SoftwareLicenseRepository.SuggestInventoryNum(query);
                default:
                    return null!;
            }
        }
        public IEnumerable<dynamic> SuggestLicense(string sample)
        {
            return SoftwareLicenseRepository.SuggestLicense(sample);
        }
        /// <summary>
        /// The detected activation key is looked up only when both the product id and the object id
        /// are positive; otherwise null is passed to the repository.
        /// </summary>
        public IEnumerable<dynamic> SuggestLicenseForProduct(string sample, int productId, int objectId, bool userLicenseOnly = false)
        {
            string actKey = null!;
            if (productId > 0 && objectId > 0)
            {
                actKey = ProductService.GetDetectedActivationKey(productId, objectId);
            }
            return SoftwareLicenseRepository.SuggestLicenseForProduct(sample, productId, objectId, actKey, userLicenseOnly);
        }
        /// <summary>
        /// Covers three cases. If the product is the license's primary product, it is updated
        /// through License.AddOrUpdateProduct. If it is linked and IsPrimaryProduct is set, the two
        /// products swap roles in one transaction. If it is linked but not made primary, only its
        /// notes change. A product that is neither primary nor linked is left as it is.
        /// </summary>
        public void UpdateLicenseProduct(SoftwareLicenseEditProductModel model)
        {
            tblLicHist currentLicense = License.GetById(model.SoftwareLicenseId);
            // user wants to update all product to which the license is linked
            if (currentLicense.lintProductId == model.ProductId)
            {
                License.AddOrUpdateProduct(model.SoftwareLicenseId, model.ProductId, model.Notes);
                return;
            }
            LicDowngrade linkedProduct = SoftwareLicenseRepository.GetLinkedProduct(model.SoftwareLicenseId, model.ProductId);
            if (linkedProduct != null)
            {
                // set chosen product as primary product
                if (model.IsPrimaryProduct)
                {
                    using (ScopeInfo scope = ConnectionScope.Get())
                    {
                        scope.BeginTransaction();
                        UtilsService.SetContextInfo();
                        // move current primary product to links
                        SoftwareLicenseRepository.UpdateLinkedProduct(model.SoftwareLicenseId, model.ProductId, currentLicense.lintProductId, currentLicense.ProductNotes);
                        // set relationship between licence and chosen product as primary product
                        SoftwareLicenseRepository.SetPrimaryProduct(model.SoftwareLicenseId, currentLicense.lintProductId, model.ProductId, model.Notes);
                        // Coverage is recomputed inside the transaction, after the swap, so it
                        // reflects the new primary product.
                        LicenseRepository.UpdateProductCoverage(model.SoftwareLicenseId);
                        scope.CommitTransaction();
                    }
                }
                else
                {
                    using (ScopeInfo scope = ConnectionScope.Get())
                    {
                        scope.BeginTransaction();
                        UtilsService.SetContextInfo();
                        // The link's own product id is passed on both sides, so only its notes are
                        // replaced.
                        SoftwareLicenseRepository.UpdateLinkedProduct(model.SoftwareLicenseId, linkedProduct.ProductId, linkedProduct.ProductId, model.Notes);
                        scope.CommitTransaction();
                    }
                }
            }
        }
        /// <summary>
        /// AM admins get every organization whatever the modify flag; other users get the
        /// organizations the repository grants to the current person for that flag.
        /// </summary>
        private IEnumerable<int> OrganizationUserHasRightsTo(bool modify)
        {
            if (PersonPrincipal.CurrentPerson.IsAMAdmin())
            {
                return SoftwareLicenseRepository.GetAllOrganizations();
            }
            return SoftwareLicenseRepository.GetOrganizationsUserHasRightsTo(PersonPrincipal.CurrentPersonId, modify);
        }
        public bool AreAllLicesesOfSpecificKind(string licenseIds, bool perMachine)
        {
            return SoftwareLicenseRepository.AreAllLicesesOfSpecificKind(licenseIds, perMachine);
        }
        public async Task<int> GetRelatedLicensesCountAsync(int id, CancellationToken cancellationToken = default)
        {
            if(id <= 0)
            {
                return 0;
            }
            return await SoftwareLicenseRepository.GetRelatedLicensesCountAsync(id, cancellationToken);
        }
        public IEnumerable<LicenseRelationTypesModel> GetSeparateRelationTypes()
        {
            return SoftwareLicenseRepository.GetSeparateRelationTypes();
        }
        /// <summary>
        /// NewRelation passes 0 as the relation id, where EditRelation passes the existing
        /// RelationId to the same AddOrUpdateRelation call. Both do nothing if the user can't
        /// manage the source license.
        /// </summary>
        public void NewRelation(EditLicRelationViewModel model)
        {
            if (License.CanUserManage(model.LicenseId))
            {
                License.AddOrUpdateRelation(model.LicenseId, model.TargetLicenseId, model.RelationTypeId, 0);
            }
        }
        public void EditRelation(EditLicRelationViewModel model)
        {
            if (License.CanUserManage(model.LicenseId))
            {
                License.AddOrUpdateRelation(model.LicenseId, model.TargetLicenseId, model.RelationTypeId, (int)model.RelationId!);
            }
        }
        /// <summary>
        /// Ids of 0 or below throw ArgumentOutOfRangeException before the repository is called.
        /// </summary>
        public LicHistRelation GetRelation(int id)
        {
            if (id <= 0)
            {
                throw new System.ArgumentOutOfRangeException("Parameter id must be greater than 0");
            }
            return SoftwareLicenseRepository.GetRelation(id);
        }
        /// <summary>
        /// Does nothing when the user can't manage the license or the list is empty; otherwise each
        /// relation is removed in turn. Delete calls this inside its per-license transaction.
        /// </summary>
        public void RemoveRelation(int softwareLicenseId, IEnumerable<int> relationIds)
        {
            if (License.CanUserManage(softwareLicenseId) && relationIds.Any())
            {
                foreach (int relationId in relationIds)
                {
                    License.RemoveRelation(softwareLicenseId, relationId);
                }
            }
        }
        public bool IsAssignedToDisabledAccount(int licenseId)
        {
            return LicenseRepository.IsAssignedToDisabledAccount(licenseId);
        }
        public bool IsExceeded(int licenseId)
        {
            return LicenseRepository.IsExceeded(licenseId);
        }
        public tblLicHist GetById(int id)
        {
            return LicenseRepository.GetById(id);
        }
    }
}

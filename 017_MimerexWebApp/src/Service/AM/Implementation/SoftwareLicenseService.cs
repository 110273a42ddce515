/*
 * Coordinates software license operations across the software license repository, the license
 * repository, the product service and the static License helper. Most write paths first check
 * License.CanUserManage for the license. Multi-step changes open a transaction on the current
 * connection scope, call UtilsService.SetContextInfo, run the repository calls and then commit.
 * Reads mostly pass straight to the repositories. Count methods return 0 for non-positive ids
 * without querying, and the organization rights list is cached per person for five minutes.
 */
using Mimerex.API.AM;
using Mimerex.API.AM.Repository;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.AM.Licenses;
using Mimerex.WebApp.Models.AM.SoftwareLicenses;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Service.Common;
using Mimerex.WebApp.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.AM.Implementation
{
    public class SoftwareLicenseService : ISoftwareLicenseService
    {
        private readonly ISoftwareLicenseRepository SoftwareLicenseRepository;
        private readonly IProductService ProductService;
        private readonly IUtilsService UtilsService;
        private readonly ILicenseRepository LicenseRepository;

        /// <summary>
        /// Repositories and services are injected. License, ConnectionScope, PersonPrincipal and
        /// CacheUtil are reached statically.
        /// </summary>
        public SoftwareLicenseService(
            ISoftwareLicenseRepository softwareLicenseRepository,
            IProductService productService,
            IUtilsService utilsService,
            ILicenseRepository licenseRepository
            )
        {
            this.SoftwareLicenseRepository = softwareLicenseRepository;
            this.ProductService = productService;
            this.UtilsService = utilsService;
            this.LicenseRepository = licenseRepository;
        }

        /// <summary>
        /// Products is a comma-separated id string, and each id is added or updated with the same
        /// notes. If the user cannot manage the license, nothing happens and no error is raised.
        /// </summary>
        public void AddProducts(SoftwareLicenseAddProductsModel model)
        {
            if (License.CanUserManage(model.SoftwareLicenseId))
            {
                var productIds = model.Products.ToIntList(',');
                foreach (var productId in productIds)
                {
                    License.AddOrUpdateProduct(model.SoftwareLicenseId, productId, model.Notes);
                }
            }
        }

        /// <summary>
        /// assignOnAdd is true on create when automatic assignment is requested. On update it is
        /// true only when auto-assign changes from off to on. For example, stored false and
        /// requested true gives true, while stored true and requested true gives false.
        /// </summary>
        public void CreateOrUpdate(SoftwareLicenseEditModel model)
        {
            tblLicHist existingLicense = new tblLicHist();
            bool assignOnAdd = false;
            bool isUpdate = model.Id.HasValue;
            if (isUpdate)
            {
                existingLicense = License.GetById(model.Id.Value);
                assignOnAdd = !existingLicense.AutoAssign && model.AutomaticAssignment;
            }
            else
            {
                assignOnAdd = model.AutomaticAssignment;
            }

            var newLicense = model.ToDbModel();
            newLicense.OrganizationNodeId = model.OrganizationNode;
            newLicense.AutoAssignNow = assignOnAdd;

            // The returned id is written back to the model, so the steps below can use
            // model.Id.Value for both new and updated licenses.
            model.Id = License.CreateOrUpdate(newLicense);

            // Custom column values of a newly created license have no owner id yet, so they
            // receive the id just assigned.
            if (model.CustomCols.Id == 0)
            {
                model.CustomCols.Id = model.Id.Value;
            }
            // Custom values, assignment count, assignment field propagation and auto-assign flags
            // are written in one transaction after the license row itself has been saved.
            using (var scopeInfo = ConnectionScope.Get())
            {
                scopeInfo.BeginTransaction();

                UtilsService.SetContextInfo();
                model.CustomCols.UpdateValues();

                // An updated license whose kind changes away from kind id 5 has its assignment
                // count set to one.
                if (isUpdate && existingLicense.LicKindId == 5 && newLicense.LicKindId != existingLicense.LicKindId)
                {
                    SoftwareLicenseRepository.SetLicenseAssignmentCountToOne(model.Id.Value);
                }
                // The stored values from existingLicense are passed with the new ones, so the
                // repository receives both the previous key or cost center and its replacement. A
                // null flag counts as false.
                if (isUpdate && ((model.ChangeActivationKeyInAssignments ?? false) || (model.ChangeCostCenterInAssignments ?? false)))
                {
                    if (model.ChangeActivationKeyInAssignments ?? false)
                    {
                        SoftwareLicenseRepository.UpdateLicenseItemsActivationKey(model.Id.Value, existingLicense.txtActivationKey,
                            model.ActivationKey);
                    }
                    if (model.ChangeCostCenterInAssignments ?? false)
                    {
                        SoftwareLicenseRepository.UpdateLicenseItemsCostCenter(model.Id.Value, existingLicense.txtDepartment,
                            model.CostCenter);
                    }
                }
                // Only updates reach this step. A newly created license carries the request in
                // AutoAssignNow on the saved model instead.
                if ((isUpdate && assignOnAdd))
                {
                    SoftwareLicenseRepository.SetAllLicHistItemsToAutoAssigned(model.Id.Value);
                }
                scopeInfo.CommitTransaction();
            }
        }

        /// <summary>
        /// Each permitted id is deleted in its own transaction, together with its related licenses.
        /// The method returns null when every id was deleted, including when ids is empty. It
        /// returns a result with NotDeleted set when the user could not manage at least one id, and
        /// those ids are skipped while the rest are still deleted.
        /// </summary>
        public SoftwareLicenseDeleteResult Delete(IEnumerable<int> ids)
        {
            var result = new SoftwareLicenseDeleteResult();
            bool notDeletedAny = false;
            foreach (var id in ids)
            {
                if (License.CanUserManage(id))
                {
                    using (var scopeInfo = ConnectionScope.Get())
                    {
                        scopeInfo.BeginTransaction();

                        UtilsService.SetContextInfo();

                        SoftwareLicenseRepository.Delete(id, PersonPrincipal.CurrentPersonId);

                        // The related ids are read after the delete call in the same transaction.
                        // RemoveRelation checks the rights again and does nothing for an empty
                        // list.
                        List<int> relatedLicenses = SoftwareLicenseRepository.GetRelatedLicenses(id);

                        RemoveRelation(id, relatedLicenses);

                        scopeInfo.CommitTransaction();
                    }
                }
                else
                {
                    result.NotDeleted = true;
                    notDeletedAny = true;
                }
            }
            if (!notDeletedAny)
            {
                return null;
            }

            return result;

        }

        /// <summary>
        /// All listed assignments are updated in one transaction. Only fields whose Enabled flag is
        /// set overwrite the loaded values, and the other fields keep what is stored.
        /// </summary>
        public void EditAssignmentMulti(AssignLicenseMultiEditModel model)
        {
            model.AssignmentsIds = model.AssignmentsIdsString.ToIntList(',');
            using (var scopeInfo = ConnectionScope.Get())
            {
                scopeInfo.BeginTransaction();
                UtilsService.SetContextInfo();
                foreach (int assignmentId in model.AssignmentsIds)
                {
                    tblLicHistItem licenseHistoryItem = License.GetItemById(assignmentId);

                    if (model.NoteEnabled)
                    {
                        licenseHistoryItem.txtMemo = model.Note;
                    }
                    if (model.CostCenterEnabled)
                    {
                        licenseHistoryItem.txtDepartment = model.CostCenter;
                    }
                    if (model.InventoryNumberEnabled)
                    {
                        licenseHistoryItem.txtInventoryNum = model.InventoryNumber;
                    }
                    License.EditAssignment(licenseHistoryItem);
                }
                scopeInfo.CommitTransaction();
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
        /// Non-positive ids return 0 without a repository call. The same guard is used by the other
        /// async count methods.
        /// </summary>
        public async Task<int> GetAssignmentRowsCountAsync(int id, CancellationToken cancellationToken = default)
        {
            if (id <= 0) { return 0; }

            return await SoftwareLicenseRepository.GetAssignmentRowsCountAsync(id, cancellationToken);
        }

        public IEnumerable<tblLicHistItem> GetAssignments(IEnumerable<int> assignmentsIds)
        {
            return SoftwareLicenseRepository.GetAssignments(assignmentsIds);
        }

        /// <summary>
        /// Available count is the total minus the current assignments for a valid license, and 0
        /// for an invalid one. For example, a total of 10 with 3 assigned gives 7. A total of 10
        /// with 12 assigned gives -2.
        /// </summary>
        public int GetAvailableCount(SoftwareLicenseModel model)
        {
            var assignmentsCount = GetAssignedLicesesCount(model.Id);
            var licAvailableCount = model.Valid ? model.CountTotal - assignmentsCount : 0;
            return licAvailableCount;
        }

        public async Task<int> GetDocumentsCountAsync(int id, CancellationToken cancellationToken = default)
        {
            if (id <= 0) { return 0; }

            return await SoftwareLicenseRepository.GetDocumentsCountAsync(id, PersonPrincipal.CurrentPersonId, cancellationToken);
        }

        /// <summary>
        /// The cache key includes both the modify flag and the current person id, so each person
        /// and flag combination is cached separately for five minutes.
        /// </summary>
        public IEnumerable<int> GetOrganizationsUserHasRightsTo(bool modify)
        {
            return CacheUtil.GetOrCreateCachedItem(
                $"Organization_user_has_read_rights_to_{modify}_{PersonPrincipal.CurrentPersonId}",
                () => OrganizationUserHasRightsTo(modify), minutes: 5);
        }

        public LicDowngrade GetLinkedProduct(int licenseId, int productId)
        {
            return SoftwareLicenseRepository.GetLinkedProduct(licenseId, productId);
        }

        public async Task<int> GetProductsCountAsync(int id, CancellationToken cancellationToken = default)
        {
            if (id <= 0) { return 0; }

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
        /// Products are removed in one transaction, and product coverage is recalculated after the
        /// commit. An empty id list or missing rights does nothing.
        /// </summary>
        public void RemoveProducts(int softwareLicenseId, IEnumerable<int> productIds)
        {
            if (License.CanUserManage(softwareLicenseId) && productIds.Any())
            {
                using (var scopeInfo = ConnectionScope.Get())
                {
                    scopeInfo.BeginTransaction();

                    UtilsService.SetContextInfo();

                    foreach (var productId in productIds)
                    {
                        SoftwareLicenseRepository.RemoveProduct(softwareLicenseId, productId);
                    }

                    scopeInfo.CommitTransaction();
                }
                LicenseRepository.UpdateProductCoverage(softwareLicenseId);
            }
        }

        /// <summary>
        /// Admins get the repository's decision. Other users see the field only when they have
        /// modify rights to more than one organization, so exactly one organization gives false.
        /// </summary>
        public bool ShowOrganizationField()
        {
            if (PersonPrincipal.CurrentPerson.IsAMAdmin())
            {
                return SoftwareLicenseRepository.ShowOrganizationField();
            }

            var organizationsUserHasRightsTo = GetOrganizationsUserHasRightsTo(modify: true);
            if (organizationsUserHasRightsTo == null)
            {
                return false;
            }

            return organizationsUserHasRightsTo.Count() > 1;
        }

        /// <summary>
        /// Field types other than the three handled return null, not an empty sequence.
        /// </summary>
        public IEnumerable<object> SuggestFormFieldValue(PropertyFieldType fieldType, string query, int? licenseId)
        {
            switch (fieldType)
            {
                case PropertyFieldType.ActivationKey:
                    return SoftwareLicenseRepository.SuggestActivationKey(query, licenseId);

                case PropertyFieldType.CostCentre:
                    return SoftwareLicenseRepository.SuggestCostCentre(query);

                case PropertyFieldType.InventoryNum:
                    return SoftwareLicenseRepository.SuggestInventoryNum(query);
            }

            return null;
        }

        public IEnumerable<object> SuggestLicense(string sample)
        {
            return SoftwareLicenseRepository.SuggestLicense(sample);
        }

        /// <summary>
        /// The detected activation key is looked up only when both the product and object ids are
        /// positive. Otherwise null is passed to the repository.
        /// </summary>
        public IEnumerable<object> SuggestLicenseForProduct(string sample, int productId, int objectId, bool userLicenseOnly = false)
        {
            string detectedActivationKey = null;
            if (productId > 0 && objectId > 0)
            {
                detectedActivationKey = ProductService.GetDetectedActivationKey(productId, objectId);
            }

            return SoftwareLicenseRepository.SuggestLicenseForProduct(sample, productId, objectId, detectedActivationKey, userLicenseOnly);
        }

        /// <summary>
        /// When the product is already the primary product, only its notes are updated through
        /// AddOrUpdateProduct. Otherwise the product must already be linked, and if it is not,
        /// nothing changes.
        /// </summary>
        public void UpdateLicenseProduct(SoftwareLicenseEditProductModel model)
        {
            var softwareLicense = License.GetById(model.SoftwareLicenseId);

            if (softwareLicense.lintProductId == model.ProductId)
            {
                License.AddOrUpdateProduct(model.SoftwareLicenseId, model.ProductId, model.Notes);
                return;
            }

            var existingProduct = SoftwareLicenseRepository.GetLinkedProduct(model.SoftwareLicenseId, model.ProductId);
            if (existingProduct != null)
            {
                // Promoting a linked product swaps roles. The linked row is rewritten to hold the
                // old primary product and its notes, then the primary product is set to the new
                // one with the model's notes, and coverage is updated inside the same transaction.
                if (model.IsPrimaryProduct)
                {
                    using (var scopeInfo = ConnectionScope.Get())
                    {
                        scopeInfo.BeginTransaction();

                        UtilsService.SetContextInfo();

                        SoftwareLicenseRepository.UpdateLinkedProduct(model.SoftwareLicenseId, model.ProductId, softwareLicense.lintProductId, softwareLicense.ProductNotes);
                        SoftwareLicenseRepository.SetPrimaryProduct(model.SoftwareLicenseId, softwareLicense.lintProductId, model.ProductId, model.Notes);
                        LicenseRepository.UpdateProductCoverage(model.SoftwareLicenseId);
                        scopeInfo.CommitTransaction();
                    }
                }
                else
                {
                    using (var scopeInfo = ConnectionScope.Get())
                    {
                        scopeInfo.BeginTransaction();

                        UtilsService.SetContextInfo();

                        // For a linked product that stays secondary, the product id is left as is
                        // and only the notes change.
                        SoftwareLicenseRepository.UpdateLinkedProduct(model.SoftwareLicenseId, existingProduct.ProductId, existingProduct.ProductId, model.Notes);

                        scopeInfo.CommitTransaction();
                    }
                }
            }
        }

        /// <summary>
        /// Admins get every organization, and other users get those the repository grants for the
        /// given modify flag.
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
            if (id <= 0) { return 0; }

            return await SoftwareLicenseRepository.GetRelatedLicensesCountAsync(id, cancellationToken);
        }

        public IEnumerable<LicenseRelationTypesModel> GetSeparateRelationTypes()
        {
            return SoftwareLicenseRepository.GetSeparateRelationTypes();
        }

        public void NewRelation(EditLicRelationViewModel model)
        {
            if (License.CanUserManage(model.LicenseId))
            {
                // Relation id 0 tells AddOrUpdateRelation to add a new relation, while
                // EditRelation passes the existing RelationId.
                License.AddOrUpdateRelation(model.LicenseId, model.TargetLicenseId, model.RelationTypeId, 0);
            }
        }

        public void EditRelation(EditLicRelationViewModel model)
        {
            if (License.CanUserManage(model.LicenseId))
            {
                // RelationId.Value throws when the model carries no relation id.
                License.AddOrUpdateRelation(model.LicenseId, model.TargetLicenseId, model.RelationTypeId, model.RelationId.Value);
            }
        }

        public LicHistRelation GetRelation(int id)
        {
            // Non-positive ids raise an ArgumentOutOfRangeException instead of querying.
            if (id <= 0)
            {
                throw new ArgumentOutOfRangeException("Parameter id must be greater than 0");
            }
            return SoftwareLicenseRepository.GetRelation(id);
        }

        /// <summary>
        /// Each relation is removed with its own call, and no transaction is opened here. When
        /// called from Delete, these calls run inside Delete's transaction.
        /// </summary>
        public void RemoveRelation(int softwareLicenseId, IEnumerable<int> relationIds)
        {
            if (License.CanUserManage(softwareLicenseId) && relationIds.Any())
            {
                foreach (var relationId in relationIds)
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

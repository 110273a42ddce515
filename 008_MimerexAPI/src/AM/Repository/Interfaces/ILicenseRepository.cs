/*
 * Covers licenses (tblLicHist) end to end: create, update and delete; assign, share, release and
 * auto-assign items; check user rights to read or manage; manage relations between licenses;
 * handle product coverage and installations; and sync external objects and Microsoft 365 counts.
 * Most sync methods take int ids and return counts or ids. The async members deal with external
 * ids, external objects and the M365 counts. Some methods take id lists packed into a single
 * string rather than a collection.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.AM.Repository.Interfaces;

public interface ILicenseRepository
{
    void Assign(tblLicHistItem item);
    /// <summary>
    /// nodeId and externalObjectId are both nullable, so a license can be assigned to a node, to an
    /// external object, or with either left empty.
    /// </summary>
    Task AssignToExistingOrCreateNewAsync(int licenseId, int? nodeId, int? externalObjectId, CancellationToken cancellationToken);
    void AssignItemToPreviousLicenseVersions(int itemId);
    /// <summary>
    /// Both auto-assign variants return an int; the existing-item form takes an item id, the
    /// new-item form a license id.
    /// </summary>
    int AutoAssignExistingItem(int itemId, int nodeId);
    int AutoAssignNewItem(int licId, int nodeId);
    /// <summary>
    /// Rights checks come in per-license, per-organization and any-license forms, each keyed by
    /// person id; the organization node id is nullable.
    /// </summary>
    bool CanUserManageLicense(int licenseId, int personId);
    bool CanUserManageLicenseForOrganization(int? nodeId, int personId);
    bool UserHasRightToModifyAnyLicense(int personId);
    bool UserHasRightToReadAnyLicense(int personId);
    bool CanUserReadLicense(int licenseId, int personId);
    int Create(tblLicHist license);
    int GetAssignedLicensesCount(int licId);
    tblLicHist GetById(int licenseId);
    IEnumerable<tblLicHistItem> GetByObjectId(int objectId);
    int GetFreeLicensesCount(int licId);
    IEnumerable<int> GetItemsOutsideFilter(int key, string value);
    IEnumerable<int> GetItemsWhereAssignOnPackEnded(int? computerId, int? licenseId);
    IEnumerable<AutoAssignedLicense> GetLicensesToAssign(int? licenseId);
    IEnumerable<tblLicHist> GetLicensesToAssignNow();
    /// <summary>
    /// Both filters default to null, so a call with no arguments passes no license or computer
    /// restriction.
    /// </summary>
    IEnumerable<AutoAssignedLicense> GetLicensesWithFilter(int? licenseId = null, int? computerId = null);
    /// <summary>
    /// products is a collection, while filter and organization are plain strings.
    /// </summary>
    IEnumerable<ProductInstallation> GetProductsInstallations(IEnumerable<int> products, int? computerId, string filter, string organization);
    IEnumerable<int> GetUninstalledProducts(int? computerId, int? licenseId);
    IEnumerable<tblLicHistItem> GetValidItems(int licenseId);
    /// <summary>
    /// objectIds is a single string rather than a collection.
    /// </summary>
    void InvalidateOemLicences(string objectIds, int personId, System.DateTime date);
    int Release(int licenseItemId);
    void SetContextInfo(int personId);
    void Share(tblLicTrans sharedLicense);
    void DisableAutoAssignNow(int intLicHistId);
    void Update(tblLicHist license);
    void UpdateSharing(int productId, int objectId, int licenseObjectId, string note);
    void RemoveSharing(int productId, int objectId);
    void UpdateProductCoverage(int licenseId);
    void AddOrUpdateProduct(int id, int productId, string notes);
    /// <summary>
    /// Returns a LicHistRelation, the same type that RemoveRelation takes, so a relation can be
    /// loaded by id and then passed on for removal.
    /// </summary>
    LicHistRelation GetRelation(int relationId);
    void AddRelation(int sourceLicenseId, int targetLicenseId, int relationId, int personId);
    void UpdateRelation(int relationId, int beginLicHistId, int endLicHistId, int relationTypeId, int personId);
    void RemoveRelation(LicHistRelation relation);
    /// <summary>
    /// This check and the two after it take the same four arguments, so one set of values can be
    /// run through all three before AddRelation or UpdateRelation.
    /// </summary>
    bool RelationIsDuplicit(int relationId, int sourceLicenseId, int targetLicenseId, int relationTypeId);
    bool RelationIsOneToMany(int relationId, int sourceLicenseId, int targetLicenseId, int relationTypeId);
    bool RelationIsCycle(int relationId, int sourceLicenseId, int targetLicenseId, int relationTypeId);
    LicenseRelationModel GetRelationNames(int beginLicHistId, int endLicHistId, int licHistRelationTypeId);
    tblLicTrans GetSharedLicense(int productId, int objectId);
    void Delete(int licenseId);    
    IEnumerable<tblLicHist> GetByProductId(int productId);
    bool AutoAssignLicenseExists();
    bool IsAssignedToDisabledAccount(int licenseId);
    bool IsExceeded(int licenseId);
    /// <summary>
    /// Looks up a license by a string external id, unlike GetById, which takes an int.
    /// </summary>
    Task<tblLicHist> GetByExternalIdAsync(string externalId, CancellationToken cancellationToken);
    /// <summary>
    /// Returns a sequence, so one id and user principal name pair can match several external
    /// objects.
    /// </summary>
    Task<IEnumerable<ExternalObject>> GetExternalObjectAsync(string id, string userPrincipalName, CancellationToken cancellationToken);
    Task<int> CreateExternalObjectAsync(ExternalObject externalObject, CancellationToken cancellationToken);
    Task ExternalObjectTableCleanupAsync(CancellationToken cancellationToken);
    /// <summary>
    /// This and the next two M365 counts are async and return plain ints.
    /// </summary>
    Task<int> GetM365LicensesCountAsync(CancellationToken cancellationToken);
    Task<int> GetM365ExceededLicensesCountAsync(CancellationToken cancellationToken);
    Task<int> GetM365LicensesAssignedToDisabledAccountsCountAsync(CancellationToken cancellationToken);
    Task UpdateExternalObjectAsync(int personId, ExternalObject externalObject, CancellationToken cancellationToken);
}

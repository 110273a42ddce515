/*
 * Declares software license operations: deleting and editing, assignments and their activation
 * keys, linked and primary products, related licenses, organization rights and suggestions for
 * license fields. Counts come from the async Get...CountAsync members, each with an optional
 * CancellationToken.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models.AM.SoftwareLicenses;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Repository.AM.Interfaces;

public interface ISoftwareLicenseRepository
{
    void Delete(int softwareLicenseId, int personId);
    void EditProduct(int softwareLicenseId, int productId, string notes);
    int GetAssignedLicesesCount(int id);
    tblLicHistItem GetAssignmentById(int assignmentId);
    Task<int> GetAssignmentRowsCountAsync(int id, CancellationToken cancellationToken = default);
    Task<int> GetDocumentsCountAsync(int id, int personId, CancellationToken cancellationToken = default);
    /// <summary>
    /// GetOrganizationsUserHasRightsTo narrows by personId and modify, while GetAllOrganizations
    /// takes no filter.
    /// </summary>
    IEnumerable<int> GetOrganizationsUserHasRightsTo(int personId, bool modify);
    IEnumerable<int> GetAllOrganizations();
    LicDowngrade GetLinkedProduct(int licenseId, int productId);
    bool ShowOrganizationField();
    Task<int> GetProductsCountAsync(int id, CancellationToken cancellationToken = default);
    bool IsAssignedToSameObject(int licenseId);
    bool IsNodeAlreadyAssigned(int licenseId, int assignmentId, int objectId);
    void RemoveProduct(int softwareLicenseId, int productId);
    IEnumerable<dynamic> SuggestActivationKey(string sample, int? licenseId);
    IEnumerable<dynamic> SuggestCostCentre(string sample);
    IEnumerable<dynamic> SuggestInventoryNum(string sample);
    IEnumerable<dynamic> SuggestLicense(string sample);
    /// <summary>
    /// Narrows the suggestion by product, object, activation key and the userLicenseOnly flag.
    /// </summary>
    IEnumerable<dynamic> SuggestLicenseForProduct(string sample, int productId, int objectId, string activationKey, bool userLicenseOnly);
    /// <summary>
    /// UpdateLinkedProduct and SetPrimaryProduct both take the previous and the new product id
    /// together with notes.
    /// </summary>
    void UpdateLinkedProduct(int licenseId, int oldProductId, int productId, string notes);
    void SetPrimaryProduct(int licenseId, int oldProductId, int productId, string notes);
    /// <summary>
    /// The UpdateLicenseItems members take both the old and the new value of the field for the
    /// license.
    /// </summary>
    void UpdateLicenseItemsActivationKey(int licenseId, string oldActivationKey, string activationKey);
    void UpdateLicenseItemsCostCenter(int licenseId, string oldCostCenter, string costCenter);
    void SetLicenseAssignmentCountToOne(int licenseId);
    /// <summary>
    /// assignmentId is nullable here, unlike in IsNodeAlreadyAssigned.
    /// </summary>
    bool IsActivationKeyAlreadyUsed(int licenseId, int? assignmentId, string activationKey);
    IEnumerable<tblLicHistItem> GetAssignments(IEnumerable<int> assignmentsIds);
    /// <summary>
    /// licenseIds is passed as a string rather than a collection, and perMachine selects the kind
    /// being tested.
    /// </summary>
    bool AreAllLicesesOfSpecificKind(string licenseIds, bool perMachine);
    List<int> GetRelatedLicenses(int id);
    Task<int> GetRelatedLicensesCountAsync(int id, CancellationToken cancellationToken = default);
    IEnumerable<LicenseRelationTypesModel> GetSeparateRelationTypes();
    LicHistRelation GetRelation(int id);
    void SetAllLicHistItemsToAutoAssigned(int licHistId);
}

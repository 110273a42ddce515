/*
 * Covers software license records: editing licenses with their products, assignments and
 * relations, deleting by id, suggestions for lookups, and counts. Most members are synchronous.
 * The four per-license count methods are the asynchronous ones, and each takes an optional
 * cancellation token. Several members take or return database types such as tblLicHist and
 * tblLicHistItem directly rather than view models.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models.AM.Licenses;
using Mimerex.WebApp.Models.AM.SoftwareLicenses;

namespace Mimerex.WebApp.Service.AM.Interfaces
{
    public interface ISoftwareLicenseService
    {
        void AddProducts(SoftwareLicenseAddProductsModel model);

        void CreateOrUpdate(ViewModels.SoftwareLicenseEditModel model);

        /// <summary>
        /// Delete takes a batch of ids and returns a SoftwareLicenseDeleteResult, so callers get an
        /// outcome object to inspect rather than nothing.
        /// </summary>
        SoftwareLicenseDeleteResult Delete(IEnumerable<int> ids);

        void EditAssignmentMulti(ViewModels.AssignLicenseMultiEditModel model);

        int GetAssignedLicesesCount(int id);

        tblLicHistItem GetAssignmentById(int assignmentId);

        IEnumerable<tblLicHistItem> GetAssignments(IEnumerable<int> assignmentsIds);

        int GetAvailableCount(SoftwareLicenseModel model);

        IEnumerable<int> GetOrganizationsUserHasRightsTo(bool modify);

        LicDowngrade GetLinkedProduct(int licenseId, int productId);

        /// <summary>
        /// assignmentId is nullable, so the key check can be asked with or without an assignment
        /// id.
        /// </summary>
        bool IsActivationKeyAlreadyUsed(int licenseId, int? assignmentId, string activationKey);

        bool IsAssignedToSameObject(int licenseId);

        void RemoveProducts(int softwareLicenseId, IEnumerable<int> productIds);

        bool ShowOrganizationField();

        /// <summary>
        /// The three suggestion methods return dynamic items, so member access on them is bound at
        /// run time; a misspelled member still compiles and fails only when it is read.
        /// </summary>
        IEnumerable<dynamic> SuggestFormFieldValue(PropertyFieldType fieldType, string query, int? licenseId);

        IEnumerable<dynamic> SuggestLicense(string sample);

        IEnumerable<dynamic> SuggestLicenseForProduct(string sample, int productId, int objectId, bool userLicenseOnly = false);

        void UpdateLicenseProduct(SoftwareLicenseEditProductModel model);

        /// <summary>
        /// licenseIds arrives as one string, unlike the other members, which take ids as int or
        /// IEnumerable&lt;int&gt;.
        /// </summary>
        bool AreAllLicesesOfSpecificKind(string licenseIds, bool perMachine);

        IEnumerable<LicenseRelationTypesModel> GetSeparateRelationTypes();

        public LicHistRelation GetRelation(int id);
        void NewRelation(ViewModels.EditLicRelationViewModel model);
        void EditRelation(ViewModels.EditLicRelationViewModel model);
        void RemoveRelation(int softwareLicenseId, IEnumerable<int> relationIds);
        Task<int> GetAssignmentRowsCountAsync(int id, CancellationToken cancellationToken = default);
        Task<int> GetDocumentsCountAsync(int id, CancellationToken cancellationToken = default);
        Task<int> GetProductsCountAsync(int id, CancellationToken cancellationToken = default);
        Task<int> GetRelatedLicensesCountAsync(int id, CancellationToken cancellationToken = default);

        bool IsAssignedToDisabledAccount(int licenseId);
        bool IsExceeded(int licenseId);

        tblLicHist GetById(int id);
    }
}

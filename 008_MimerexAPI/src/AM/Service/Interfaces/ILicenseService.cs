/*
 * License management contract covering assignment, release, moves, sharing, relations and
 * permission checks. Most members take an optional int? personId that defaults to null. Assign
 * instead uses int currentPersonId = 0, so the two families mark an absent person differently.
 * Release is overloaded: one form takes an item id and one takes an item object, and both return
 * int.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Service.Interfaces
{
    public interface ILicenseService
    {
        public void AddOrUpdateProduct(int licenseId, int productId, string notes);
        /// <summary>
        /// currentPersonId defaults to 0 rather than null, and isSample defaults to false.
        /// </summary>
        void Assign(tblLicHistItem assgignment, int currentPersonId = 0, bool isSample = false);
        /// <summary>
        /// Object ids arrive as a single string, not a sequence, just as in InvalidateAllObjectOem.
        /// </summary>
        void ReleaseAllObject(string objectIds);
        /// <summary>
        /// Both targets are optional, so calling with only licItemId passes null for each.
        /// </summary>
        void Move(int licItemId, int? targetObjectId = null, string targetCostCenter = null);
        int Release(int licItemId, int? personId = null);
        int Release(tblLicHistItem lic);
        void InvalidateAllObjectOem(string objectIds, int personId, DateTime date);
        void SetContextInfo(int? personId = null);
        void UpdateCount(int licId, int count);
        /// <summary>
        /// All three filters are optional and nullable, so AutoAssign() with no arguments is a
        /// valid call; AutoRelease has the same shape.
        /// </summary>
        int AutoAssign(int? computerId = null, int? licenseId = null, int? personId = null);
        int AutoRelease(int? computerId = null, int? licenseId = null, int? personId = null);
        int CreateOrUpdate(tblLicHist license);
        tblLicHist GetById(int id, int? currentPersonId = null, bool isSample = false);
        bool CanUserReadLicense(int licenseId, int? personId = null);
        bool UserHasRightToReadAnyLicense(int? personId = null);
        bool CanUserManageLicense(int licenseId, int? personId = null);
        bool CanUserManageLicenseForOrganization(int? nodeId, int? personId = null);
        void DeleteAssignment(int licItemId, int? personId = null);
        bool CanUserManageAnyLicense(int? personId = null);
        /// <summary>
        /// relationId is optional and defaults to 0.
        /// </summary>
        void AddOrUpdateRelation(int sourceLicenseId, int targetLicenseId, int relationTypeId, int relationId = 0);
        void RemoveRelation(int sourceLicenseId, int relationId);
        void EditAssignment(tblLicHistItem assignment);
        void DeleteByProductId(int productId);
        void Share(int productId, int objectId, int licenseObjectId, string note);
        void RemoveSharing(int productId, int objectId, int? currentPersonId = null, bool isSample = false);
        /// <summary>
        /// Keyed by the same productId and objectId pair as Share and RemoveSharing.
        /// </summary>
        tblLicTrans GetSharedLicense(int productId, int objectId);
        IEnumerable<tblLicHistItem> GetValidItems(int licenseId);
        tblLicHistItem GetItemById(int licenseItemId);
        IEnumerable<tblLicHist> GetLicensesToAssignNow();
        void DisableAutoAssignNow(int intLicHistId);
        bool AutoAssignLicenseExists();
    }
}

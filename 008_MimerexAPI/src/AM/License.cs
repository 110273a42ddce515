using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;

namespace Mimerex.API.AM;

/// <summary>
/// Software licences: automatic assignment and release on a computer, and the records, rights,
/// assignments, sharing and relations the web app reaches through ILicenseService.
/// </summary>
public static class License
{
    /// <summary>
    /// Assigns the automatically assigned licences that fit the computer.
    /// </summary>
    public static int AutoAssign(int computerId)
        => ActionInvoker<ILicenseService>.InvokeAction(Service => Service.AutoAssign(computerId));

    /// <summary>
    /// Releases the automatically assigned licences the computer no longer needs.
    /// </summary>
    public static int AutoRelease(int computerId)
        => ActionInvoker<ILicenseService>.InvokeAction(Service => Service.AutoRelease(computerId));

    // The rights checks below answer false while licence management (SAM) is not activated: the
    // service asks the activation key first.
    public static bool CanUserManage(int licenseId)
        => ActionInvoker<ILicenseService>.InvokeAction(Service => Service.CanUserManageLicense(licenseId));

    public static bool CanUserManageAny(int? personId = null)
        => ActionInvoker<ILicenseService>.InvokeAction(Service => Service.CanUserManageAnyLicense(personId));

    public static bool CanUserManageInOrganization(int? organizationNodeId)
        => ActionInvoker<ILicenseService>.InvokeAction(Service => Service.CanUserManageLicenseForOrganization(organizationNodeId));

    public static bool CanUserRead(int licenseId)
        => ActionInvoker<ILicenseService>.InvokeAction(Service => Service.CanUserReadLicense(licenseId));

    public static bool CanUserReadAny()
        => ActionInvoker<ILicenseService>.InvokeAction(Service => Service.UserHasRightToReadAnyLicense());

    public static tblLicHist GetById(int licenseId)
        => ActionInvoker<ILicenseService>.InvokeAction(Service => Service.GetById(licenseId));

    public static int CreateOrUpdate(tblLicHist license)
        => ActionInvoker<ILicenseService>.InvokeAction(Service => Service.CreateOrUpdate(license));

    public static tblLicHistItem GetItemById(int licenseItemId)
        => ActionInvoker<ILicenseService>.InvokeAction(Service => Service.GetItemById(licenseItemId));

    public static void Assign(tblLicHistItem assignment)
        => ActionInvoker<ILicenseService>.InvokeAction(Service => Service.Assign(assignment));

    public static void EditAssignment(tblLicHistItem assignment)
        => ActionInvoker<ILicenseService>.InvokeAction(Service => Service.EditAssignment(assignment));

    public static void DeleteAssignment(int licenseItemId, int? personId)
        => ActionInvoker<ILicenseService>.InvokeAction(Service => Service.DeleteAssignment(licenseItemId, personId));

    public static int Release(int licenseItemId, int? personId)
        => ActionInvoker<ILicenseService>.InvokeAction(Service => Service.Release(licenseItemId, personId));

    /// <summary>
    /// Moves an assignment to another object, another cost center, or both.
    /// </summary>
    public static void Move(int licenseItemId, int? targetObjectId, string targetCostCenter)
        => ActionInvoker<ILicenseService>.InvokeAction(Service => Service.Move(licenseItemId, targetObjectId, targetCostCenter));

    public static void AddOrUpdateProduct(int licenseId, int productId, string notes)
        => ActionInvoker<ILicenseService>.InvokeAction(Service => Service.AddOrUpdateProduct(licenseId, productId, notes));

    public static void AddOrUpdateRelation(int sourceLicenseId, int targetLicenseId, int relationTypeId, int relationId)
        => ActionInvoker<ILicenseService>.InvokeAction(Service => Service.AddOrUpdateRelation(sourceLicenseId, targetLicenseId, relationTypeId, relationId));

    public static void RemoveRelation(int sourceLicenseId, int relationId)
        => ActionInvoker<ILicenseService>.InvokeAction(Service => Service.RemoveRelation(sourceLicenseId, relationId));

    public static void Share(int productId, int objectId, int licenseObjectId, string note)
        => ActionInvoker<ILicenseService>.InvokeAction(Service => Service.Share(productId, objectId, licenseObjectId, note));

    public static void RemoveSharing(int productId, int objectId)
        => ActionInvoker<ILicenseService>.InvokeAction(Service => Service.RemoveSharing(productId, objectId));

    /// <summary>
    /// The licence shared for this product and object pair, or null when none is.
    /// </summary>
    public static tblLicTrans GetShared(int productId, int objectId)
        => ActionInvoker<ILicenseService>.InvokeAction(Service => Service.GetSharedLicense(productId, objectId));
}

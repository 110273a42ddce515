using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;

namespace Mimerex.API.AM;

/// <summary>
/// Reflects the installation or the uninstallation of a software application
/// or some other product on a hardware asset (or another product). 
/// Between the two there is direct binding 1:1 (one hardware = one software).
/// </summary>
public static class Installation
{
    /// <summary>
    /// Installs a product on a hardware or product.
    /// </summary>
    /// <param name="productId">Product ID</param>
    /// <param name="objectId">AM record ID</param>
    /// <param name="note">Note for installation</param>
    public static void Install(int productId, int objectId, string note)
        => ActionInvoker<IInstallationService>.InvokeAction(Service => Service.Install(productId, objectId, note));

    /// <summary>
    /// Deletes the records of installation.
    /// </summary>
    /// <param name="installationIds">List of installation IDs</param>
    public static void Uninstall(IEnumerable<int> installationIds)
        => ActionInvoker<IInstallationService>.InvokeAction(Service => Service.Uninstall(installationIds));

    /// <summary>
    /// Registers special installation for a hardware or product.
    /// </summary>
    /// <param name="productId">Product ID</param>
    /// <param name="objectId">AM record ID</param>
    /// <param name="note">Note for installation</param>
    /// <param name="validUntil">Valid until (can be null)</param>
    public static void MarkAsSpecial(int productId, int objectId, string note, DateTime? validUntil)
        => ActionInvoker<IInstallationService>.InvokeAction(Service => Service.SpecialInstallation(productId, objectId, note, validUntil));

    /// <summary>
    /// Removes the record of special installation.
    /// </summary>
    /// <param name="objectId">AM record ID</param>
    /// <param name="productId">Product ID</param>
    public static void RemoveSpecial(int productId, int objectId)
        => ActionInvoker<IInstallationService>.InvokeAction(Service => Service.RemoveSpecialInstallation(productId, objectId));

    /// <summary>
    /// The special installation data.
    /// </summary>
    /// <param name="productId">Product ID</param>
    /// <param name="objectId">AM record ID</param>
    /// <returns><see cref="tblInstTrial"/></returns>
    public static tblInstTrial GetSpecial(int productId, int objectId)
        => ActionInvoker<IInstallationService>.InvokeAction(Service => Service.GetSpecialInstallation(productId, objectId));
}

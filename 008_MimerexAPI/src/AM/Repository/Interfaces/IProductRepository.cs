/*
 * Declares data access for tblProduct records. It covers create, read, update and delete, status
 * changes, and replacing a product with a certified one. It also covers package components stored
 * as tblProductPack, uniqueness checks, new UID generation, and two async queries.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Repository.Interfaces;

public interface IProductRepository
{
    void AddCustomProductToValidationQueueTable(int productId, int personId);
    int Create(tblProduct product);
    tblProduct GetById(int id);
    void Update(tblProduct dbModel);
    void RemovePackageComponent(int productId, int componentId);
    void AddPackageComponent(tblProductPack productPack);
    bool PackageComponentAlreadyExists(int productId, int componentId);
    void Delete(int productId);

    /// <summary>
    /// The approved version string and the nullable retirement date are passed together with the
    /// new status and the acting person.
    /// </summary>
    void ChangeStatus(int productId, int status, string approvedVersion, DateTime? willBeRetired, int personId);
    void ReplaceWithCertified(int productId, int newProductId);
    int GetNewUID();
    /// <summary>
    /// Both productId and language are nullable, so either may be omitted from the check.
    /// </summary>
    bool CheckUnique(int? productId, string name, string version, string edition, string platform, int? language);
    Task<int> GetSoftwareEmailNotifiedCountAsync(CancellationToken cancellationToken);
    Task<int?> GetIdByFullNameAsync(string fullName, CancellationToken cancellationToken);
}

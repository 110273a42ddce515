/*
 * Declares product maintenance: create-or-update returning an id, lookup, certification check,
 * deletion, status change, adding and removing package components, and replacing one product with
 * another.
 */
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Context.DB;

namespace Mimerex.API.AM.Service.Interfaces;

public interface IProductService
{
    int CreateOrUpdate(tblProduct product);

    tblProduct GetById(int productId);

    bool IsCertifiedByMIMEREX(int productId);

    void AddToValidationQueueTable(int productId);

    void RemovePackageComponent(int productId, int componentId, int? personId = null);

    void AddPackageComponent(int productId, int componentId, int? personId = null);

    void Delete(int productId);

    /// <summary>
    /// status is a plain int, and willBeRetired may be null.
    /// </summary>
    void ChangeStatus(int productId, int status, string approvedVersion, DateTime? willBeRetired);

    void ReplaceWithCertified(int productId, int newProductId);
}

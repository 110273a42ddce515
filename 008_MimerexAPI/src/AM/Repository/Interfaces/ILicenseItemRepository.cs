/*
 * Reads, moves, edits and unassigns license items, all stored as tblLicHistItem rows, and removes
 * an external object by id.
 */
using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;

namespace Mimerex.API.AM.Repository.Interfaces;

public interface ILicenseItemRepository
{
    tblLicHistItem GetById(int licItemId);
    /// <summary>
    /// licItemId defaults to 0, so callers can look up the item assigned to a license and object
    /// without passing an item id.
    /// </summary>
    tblLicHistItem GetAssigned(int licId, int objectId, int licItemId = 0);
    void Move(int licenseItemId, int personId, int objectId, string costCenter);
    int DeleteAssignment(int licenseItemId);
    void Edit(tblLicHistItem toUpdate);
    List<tblLicHistItem> GetByProductFromComputer(int objectId, int productId);
    void RemoveExternalObjectIfNotUsed(int externalObjectId);
}

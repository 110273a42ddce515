/*
 * Manages product installations on objects, keyed by product id and object id, along with special
 * installations held as tblInstTrial rows with a note and an optional expiry.
 */
using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;

namespace Mimerex.API.AM.Repository.Interfaces;

public interface IInstallationRepository
{
    /// <summary>
    /// Creates product installation.
    /// </summary>
    void Create(int productId, int objectId, string note, int personId);

    /// <summary>
    /// Updates detection of existing product installation.
    /// </summary>
    void Update(int installationId, int personId);

    tblInstHist GetProductInstallation(int productId, int objectId);
    /// <summary>
    /// Takes many installation ids in one call, whereas Update takes a single installation id.
    /// </summary>
    void Uninstall(IEnumerable<int> installationIds, int personId);
    void SpecialInstallation(tblInstTrial specialInstallation);
    /// <summary>
    /// validUntil is nullable, so a special installation can have no expiry date.
    /// </summary>
    void UpdateSpecialInstallation(int productId, int objectId, string note, System.DateTime? validUntil);
    void RemoveSpecialInstallation(int productId, int objectId);
    tblInstTrial GetSpecialInstallation(int productId, int objectId);
}

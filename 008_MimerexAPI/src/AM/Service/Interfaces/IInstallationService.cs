/*
 * Internal installation contract. The special-installation members share a productId and objectId
 * key, and Install's optional person id and sample flag default to null and false.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Service.Interfaces
{
    internal interface IInstallationService
    {
        void Install(int productId, int objectId, string note, int? currentPersonId = null, bool isSample = false);
        void Uninstall(IEnumerable<int> installationIds);
        void SpecialInstallation(int productId, int objectId, string note, DateTime? validUntil);
        void RemoveSpecialInstallation(int productId, int objectId);
        tblInstTrial GetSpecialInstallation(int productId, int objectId);
    }
}

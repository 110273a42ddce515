using Mimerex.API.Common.Model.Database;
using Mimerex.Service.Models.AM.Intune;
using System.Collections.Generic;

namespace Mimerex.Service.Services.Interfaces
{
    /// <summary>
    /// Interface for checking Intune import collisions.
    /// </summary>
    /// <remarks>
    /// This service ensures the Intune import process respects predefined flags during the import phase before finalization.
    /// Detailed logic explanation from financial perspective see ConfigProvider.
    /// </remarks>
    internal interface IImportCollisionCheckerService
    {
        /// <summary>
        /// Adds one imported device to matchMap, keyed by node ID; errorSetBeforeImport holds the
        /// collision flag as it was before the import, null when it is not known.
        /// </summary>
        void AddImportedInfo(int nodeId, ManagedDeviceModel managedDevice, IDictionary<int, CollisionInfoModel> matchMap, bool? errorSetBeforeImport = null);
        /// <summary>
        /// Returns only the entries of matchMap that collide.
        /// </summary>
        Dictionary<int, CollisionInfoModel> GetCollidingRecords(IDictionary<int, CollisionInfoModel> matchMap);
        tblLog GetCollisionLog(int nodeId, int personId, IDictionary<int, CollisionInfoModel> matchMap);
        /// <summary>
        /// Returns the nodes whose collision flag can be cleared after the import.
        /// </summary>
        IEnumerable<int> GetNodesToUnsetCollisionFlag(IDictionary<int, CollisionInfoModel> matchMap);
        bool ShouldLogCollision(int nodeId, IDictionary<int, CollisionInfoModel> matchMap);
    }
}

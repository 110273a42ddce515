using System.Collections.Generic;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Repository.Interfaces
{
    /// <summary>
    /// Repository for SLA rights EF model.
    /// </summary>
    public interface ISlaRightsRepository
    {
        /// <summary>
        /// Adds new model.
        /// </summary>
        /// <param name="model">Model object to add</param>
        void Add(tSlaRights model);

        /// <summary>
        /// Deletes item with specified Id.
        /// </summary>
        /// <param name="slaRightId">Id of model to delete</param>
        void Delete(int slaRightId);

        /// <summary>
        /// Deletes item with specified Id.
        /// </summary>
        /// <param name="slaRightsIds">Ids of model to delete</param>
        void DeleteByIds(int[] slaRightsIds);

        /// <summary>
        /// Deletes items by section Id.
        /// </summary>
        /// <param name="sectionId">Id of section</param>
        void DeleteBySectionId(int sectionId);

        /// <summary>
        /// Deletes items by role Id.
        /// </summary>
        /// <param name="roleId">Id of role</param>
        void DeleteByRoleId(int roleId);

        /// <summary>
        /// Checks if item with specified Id exists.
        /// </summary>
        /// <param name="id">Id of model to check</param>
        /// <returns>Indicator of item existence</returns>
        bool Exists(int? id);

        /// <summary>Checks if section right with same SLA exists (optionally personId).</summary>
        /// <param name="sectionId">Section Id</param>
        /// <param name="slaId">SLA Id</param>
        /// <param name="personId">Person Id</param>
        /// <param name="groupId">Group Id</param>
        /// <returns>True if model exists</returns>
        bool SameExists(int sectionId, int slaId, int? personId, int? groupId);

        /// <summary>
        /// Returns item with the given Id.
        /// </summary>
        /// <param name="id">Item Id</param>
        /// <returns>Model</returns>
        tSlaRights GetById(int id);

        /// <summary>Returns items by section Id.</summary>
        /// <param name="id">Section Id</param>
        /// <returns>Items filtered by section Id</returns>
        IEnumerable<tSlaRights> GetBySectionId(int id);

        /// <summary>Replaces sections with another one.</summary>
        /// <param name="sectionId">Id of section to replace</param>
        /// <param name="sectionReplaceWithId">Id of section to replace with</param>
        void Replace(int sectionId, int sectionReplaceWithId);

        /// <summary>Updates model properties.</summary>
        /// <param name="model">Model to update</param>
        void Update(tSlaRights model);
    }
}

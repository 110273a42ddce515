using System.Collections.Generic;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Repository.Interfaces
{
    /// <summary>
    /// Repository interface about tHdSectionRights table.
    /// </summary>
    public interface ISectionRightRepository
    {
        /// <summary>
        /// Adds new section right.
        /// </summary>
        /// <param name="model">Object with new section right</param>
        void Add(tHdSectionRights model);

        /// <summary>
        /// Removes section right by given id.
        /// </summary>
        /// <param name="rightId">Id of section right</param>
        void Delete(int rightId);

        /// <summary>
        /// Removes section rights by given ids.
        /// </summary>
        /// <param name="rightIds">Ids of section rights</param>
        void DeleteByIds(int[] rightIds);

        /// <summary>
        /// Removes section rights by given section id.
        /// </summary>
        /// <param name="sectionId">Section id</param>
        void DeleteBySectionId(int sectionId);

        /// <summary>
        /// Removes section rights by given role id.
        /// </summary>
        /// <param name="roleId">Role id</param>
        void DeleteByRoleId(int roleId);

        /// <summary>
        /// Removes section rights by given request id.
        /// </summary>
        /// <param name="requesterRoleId">Request id</param>
        void DeleteByRequesterRoleId(int requesterRoleId);

        /// <summary>
        /// Check if section right exists.
        /// </summary>
        /// <param name="id">Id of section right</param>
        /// <returns>True - exists</returns>
        bool Exists(int? id);

        /// <summary>
        /// Gets section right by id.
        /// </summary>
        /// <param name="id">Id of section right</param>
        /// <returns>Object with section right</returns>
        tHdSectionRights GetById(int id);

        /// <summary>
        /// Gets section rights by section id.
        /// </summary>
        /// <param name="id">Id of section</param>
        /// <returns>Section rights</returns>
        IEnumerable<tHdSectionRights> GetBySectionId(int id);

        /// <summary>
        /// Replaces section of right with another one.
        /// </summary>
        /// <param name="sectionId">Section to replace</param>
        /// <param name="sectionReplaceWithId">Section which will be used instead of old section</param>
        void Replace(int sectionId, int sectionReplaceWithId);

        /// <summary>
        /// Updates section Rights cache.
        /// </summary>
        void UpdateSectionRightsCache();

        /// <summary>
        /// Updates exisiting data.
        /// </summary>
        /// <param name="model">Data</param>
        void Update(tHdSectionRights model);

        /// <summary>
        /// Check if given group is solver groupin section.
        /// </summary>
        /// <param name="groupId">Group id</param>
        /// <param name="serviceId">Section id</param>
        /// <returns>True - is solver group</returns>
        bool IsSolverGroup(int groupId, int serviceId);
    }
}

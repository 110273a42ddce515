/*
 * Declares role persistence: lookup by id, name, external object id or behavior id, plus create,
 * update and delete. Roles can be nested in other roles, and each add or removal records the
 * acting person's id. Member queries come in direct-only forms and a GetMembers form filtered by
 * flags.
 */
using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;

namespace Mimerex.API.Common.Repository.Interfaces
{
    public interface IRoleRepository
    {
        /// <summary>
        /// The only lookup taking a nullable id, so callers can pass an unset role id directly.
        /// </summary>
        bool Exists(int? roleId);

        bool CanBeDeleted(int roleId);

        tRole GetById(int roleId);

        tRole GetByAzureObjectId(string azureAdObjectId);

        tRole GetByName(string name);

        IEnumerable<tRole> GetAll();

        void Create(tRole role);

        void Update(tRole role);

        void Delete(int roleId);

        void RemoveAllRoleMembership(int roleId, int deletedByPersonId);

        IEnumerable<tPerson> GetDirectMemberUsers(int roleId);

        IEnumerable<int> GetDirectMemberUserIds(int roleId);

        IEnumerable<tRole> GetDirectMemberRoles(int roleId);

        void RemoveAllDataQueryPermissionsForRole(int roleId);

        /// <summary>
        /// Parameter order is added, into, author; all three are int, so swapping them still
        /// compiles.
        /// </summary>
        void AddToRole(int addedRoleId, int intoRoleId, int authorPersonId);

        void RemoveFromRole(int removedRoleId, int fromRoleId, int authorPersonId);

        IEnumerable<int> GetMembershipById(int roleId);

        tRole GetByBehaviorId(int roleBehaviorId);

        IEnumerable<int> GetRequestIdsSolvingByGroups(IEnumerable<int> groupIds, bool onlyWithoutSolver = false);

        IEnumerable<tPerson> GetMembersWithPassedNotificationEnabled(int roleId, int sectionId);

        /// <summary>
        /// Being params over IEnumerable, it lets callers list behavior ids inline, as in
        /// GetAllMembersInSystemRoles(a, b), or pass an existing sequence.
        /// </summary>
        IEnumerable<tPerson> GetAllMembersInSystemRoles(params IEnumerable<RoleBehavior.BehaviorId> behaviorIds);

        /// <summary>
        /// All four bool flags default to false; use named arguments when setting one, since
        /// positional bools are easy to misplace.
        /// </summary>
        IEnumerable<tPerson> GetMembers(int roleId, bool includeRemoved = false, bool includeDisabled = false, bool includeHidden = false, bool onlyWithEmail = false);

        tRole GetEveryone();

        IEnumerable<DataQuery> GetAllDataQueriesForRole(int roleId);

        IEnumerable<tPerson> GetGroupMembers(int groupId, string query = "");

        IEnumerable<int> GetPersonRoleBehaviorIds(int personId);
    }
}

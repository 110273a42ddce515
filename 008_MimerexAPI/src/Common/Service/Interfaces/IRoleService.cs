/*
 * Manages roles as tRole. It creates roles from fields or from an entity and returns an int id,
 * updates and deletes them, and looks them up by id, name, Azure object id or system RoleBehavior.
 * It also nests roles inside roles. Member queries return persons, direct member users or their
 * ids, or direct member roles. GetRequestIdsSolvingByGroups maps role ids to request ids,
 * optionally only the requests without a solver.
 */
using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;

namespace Mimerex.API.Common.Service.Interfaces;

public interface IRoleService
{
    int Create(string name, string description, string azureAdObjectId = null, int? azureAdTenantId = null);
    void Update(tRole role);
    tRole GetById(int id);
    void Delete(int id);
    void AddToRole(int addedRoleId, int intoRoleId);
    void RemoveFromRole(int removedRoleId, int fromRoleId);
    bool IsMemberOfAnotherRole(int roleId, int? memberRoleId = null, int? roleBehaviorId = null);
    /// <summary>
    /// All four flags default to false, so a plain call passes false for removed, disabled, hidden
    /// and email-only filtering.
    /// </summary>
    IEnumerable<tPerson> GetMembers(int roleId, bool includeRemoved = false, bool includeDisabled = false, bool includeHidden = false, bool onlyWithEmail = false);
    int Create(tRole role);
    IEnumerable<tRole> GetAll();
    tRole GetByName(string name);
    tRole GetByAzureObjectId(string azureAdObjectId);
    tRole GetSystemRole(RoleBehavior.BehaviorId roleBehavior);
    IEnumerable<tPerson> GetDirectMemberUsers(int roleId);
    IEnumerable<int> GetDirectMemberUserIds(int roleId);
    IEnumerable<tRole> GetDirectMemberRoles(int roleId);
    IEnumerable<int> GetRequestIdsSolvingByGroups(IEnumerable<int> roleIds, bool onlyWithoutSolver = false);
}

/*
 * Wraps the role operations: lookups by id, name, Azure AD object id or system behaviour, create,
 * update and delete, nesting one role inside another, and listing members or the requests that
 * groups are solving. Every argument, including the optional ones, is forwarded unchanged.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Common;
/// <summary>
/// Static entry points. Each call resolves IRoleService through ActionInvoker and returns its
/// result.
/// </summary>
public static class Role
{
    /// <summary>
    /// The behaviours 017's group commands ask of a role: the owners' role (the administrators)
    /// and the group of all registered persons.
    /// </summary>
    public enum RoleBehavior
    {
        /// <summary>
        /// Each value equals a database BehaviorId, so casting Role.RoleBehavior.Owener to
        /// Model.Database.RoleBehavior.BehaviorId yields Administrators, which GetSystemRole
        /// accepts.
        /// </summary>
        Owener = Model.Database.RoleBehavior.BehaviorId.Administrators,
        AllPersons = Model.Database.RoleBehavior.BehaviorId.RegisteredUsers
    }

    public static tRole GetById(int id)
    {
        return ActionInvoker<IRoleService>.InvokeAction(Service => Service.GetById(id));
    }

    public static void Update(tRole role)
    {
        ActionInvoker<IRoleService>.InvokeAction(Service => Service.Update(role));
    }

    /// <summary>
    /// The Azure AD arguments default to null for a role created without Azure AD data.
    /// </summary>
    public static int Create(string name, string description, string azureAdObjectId = null, int? azureAdTenantId = null)
    {
        return ActionInvoker<IRoleService>.InvokeAction(Service => Service.Create(name, description, azureAdObjectId, azureAdTenantId));
    }

    public static void Delete(int id)
    {
        ActionInvoker<IRoleService>.InvokeAction(Service => Service.Delete(id));
    }

    public static IEnumerable<tRole> GetAll()
    {
        return ActionInvoker<IRoleService>.InvokeAction(Service => Service.GetAll());
    }

    public static tRole GetByName(string name)
    {
        return ActionInvoker<IRoleService>.InvokeAction(Service => Service.GetByName(name));
    }

    public static tRole GetByAzureObjectId(string azureAdObjectId)
    {
        return ActionInvoker<IRoleService>.InvokeAction(Service => Service.GetByAzureObjectId(azureAdObjectId));
    }

    /// <summary>
    /// Takes the database BehaviorId, not the nested RoleBehavior; a nested value must be cast
    /// first.
    /// </summary>
    public static tRole GetSystemRole(Model.Database.RoleBehavior.BehaviorId roleBehavior)
    {
        return ActionInvoker<IRoleService>.InvokeAction(Service => Service.GetSystemRole(roleBehavior));
    }

    /// <summary>
    /// The first id is the role being added, the second the role that will contain it; swapping
    /// them nests the wrong way.
    /// </summary>
    public static void AddToRole(int addedRoleId, int intoRoleId)
    {
        ActionInvoker<IRoleService>.InvokeAction(Service => Service.AddToRole(addedRoleId, intoRoleId));
    }

    public static void RemoveFromRole(int removedRoleId, int fromRoleId)
    {
        ActionInvoker<IRoleService>.InvokeAction(Service => Service.RemoveFromRole(removedRoleId, fromRoleId));
    }

    /// <summary>
    /// Omitted memberRoleId and roleBehaviorId reach the service as null.
    /// </summary>
    public static bool IsMemberOfAnotherRole(int roleId, int? memberRoleId = null, int? roleBehaviorId = null)
    {
        return ActionInvoker<IRoleService>.InvokeAction(Service => Service.IsMemberOfAnotherRole(roleId, memberRoleId, roleBehaviorId));
    }

    /// <summary>
    /// All four filters default to false and are forwarded as given.
    /// </summary>
    public static IEnumerable<tPerson> GetMembers(int roleId, bool includeRemoved = false, bool includeDisabled = false, bool includeHidden = false, bool onlyWithEmail = false)
    {
        return ActionInvoker<IRoleService>.InvokeAction(Service => Service.GetMembers(roleId, includeRemoved, includeDisabled, includeHidden, onlyWithEmail));
    }

    public static IEnumerable<int> GetDirectMemberUserIds(int roleId)
    {
        return ActionInvoker<IRoleService>.InvokeAction(Service => Service.GetDirectMemberUserIds(roleId));
    }

    public static IEnumerable<tRole> GetDirectMemberRoles(int roleId)
    {
        return ActionInvoker<IRoleService>.InvokeAction(Service => Service.GetDirectMemberRoles(roleId));
    }

    /// <summary>
    /// onlyWithoutSolver defaults to false; the id sequence is handed over as received.
    /// </summary>
    public static IEnumerable<int> GetRequestIdsSolvingByGroups(IEnumerable<int> roleIds, bool onlyWithoutSolver = false)
    {
        return ActionInvoker<IRoleService>.InvokeAction(Service => Service.GetRequestIdsSolvingByGroups(roleIds, onlyWithoutSolver));
    }
}

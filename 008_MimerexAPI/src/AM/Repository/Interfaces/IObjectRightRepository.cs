/*
 * Declares data access for per-user object rights stored as tblUserNodeRight: adding, reading,
 * updating, and deleting by id or by role and person, plus bool permission checks for a person
 * against an object. Only the read check has an Async twin.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Repository.Interfaces;

public interface IObjectRightRepository
{
    tblUserNodeRight GetById(int id);
    void Add(tblUserNodeRight model);
    void Delete(int rightId);
    void DeleteByRoleId(int roleId, int personId);
    void Update(tblUserNodeRight model);
    /// <summary>
    /// Which right is tested is chosen by the rightColumn string, not by a typed value.
    /// </summary>
    bool HasUserObjectRight(int personId, int objectId, string rightColumn);
    bool HasRightToDeleteAllChildObjects(int personId, int objectId);
    bool UsingNodeRights();
    bool CanNodePersonRead(int personNodeId, int personId, int nodeId);
    Task<bool> CanNodePersonReadAsync(int personNodeId, int personId, int nodeId, CancellationToken cancellationToken = default);
}

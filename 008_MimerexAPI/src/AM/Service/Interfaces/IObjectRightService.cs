/*
 * Declares maintenance of per-user node right records, each change tagged with its author's id. It
 * also declares checks of whether a person holds a right on one object or on a set of objects.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using Mimerex.API.AM.Service;

namespace Mimerex.API.AM.Service.Interfaces;

// the static facade Mimerex.API.AM.ObjectRight stands nearer than the usings above
using ObjectRight = Mimerex.API.AM.Model.ObjectRight;

public interface IObjectRightService
{
    void Add(tblUserNodeRight model, int authorId);
    void Update(tblUserNodeRight model, int authorId);
    void Delete(int id, int authorId);
    bool HasUserObjectRight(int personId, int objectId, ObjectRight.Right right);
    bool UsingNodeRights();
    bool CanNodePersonRead(int personNodeId, int personId, int nodeId);
    /// <summary>
    /// Async form of CanNodePersonRead with the same three ids and an optional cancellation token.
    /// </summary>
    Task<bool> CanNodePersonReadAsync(int personNodeId, int personId, int nodeId, CancellationToken cancellationToken = default);
    bool HasUserObjectsRight(int personId, IEnumerable<int> objectIds, ObjectRight.Right right);
}

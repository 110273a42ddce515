using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using Right = Mimerex.API.AM.Model.ObjectRight.Right;

namespace Mimerex.API.AM
{
    /// <summary>
    /// Static facade over IObjectRightService, the per-object rights of a person. Every member
    /// forwards its arguments through ActionInvoker, so all checks rest with the service. The rights
    /// themselves are Mimerex.API.AM.Model.ObjectRight.Right.
    /// </summary>
    public static class ObjectRight
    {
        public static bool CheckForUser(int personId, int objectId, Right right)
        {
            return ActionInvoker<IObjectRightService>.InvokeAction(service => service.HasUserObjectRight(personId, objectId, right));
        }

        public static bool CanNodePersonRead(int personNodeId, int personId, int nodeId)
        {
            return ActionInvoker<IObjectRightService>.InvokeAction(service => service.CanNodePersonRead(personNodeId, personId, nodeId));
        }

        /// <summary>
        /// Whether node (object) rights are in use at all; without them the global roles decide.
        /// </summary>
        public static bool Enabled()
        {
            return ActionInvoker<IObjectRightService>.InvokeAction(service => service.UsingNodeRights());
        }

        public static void Add(tblUserNodeRight model, int authorId)
        {
            ActionInvoker<IObjectRightService>.InvokeAction(service => service.Add(model, authorId));
        }

        public static void Update(tblUserNodeRight model, int authorId)
        {
            ActionInvoker<IObjectRightService>.InvokeAction(service => service.Update(model, authorId));
        }

        public static void Delete(int id, int authorId)
        {
            ActionInvoker<IObjectRightService>.InvokeAction(service => service.Delete(id, authorId));
        }
    }
}

/*
 * Static entry points for creating, editing, removing, recalculating and copying object relations.
 * Each method wraps its arguments in a lambda and hands it to ActionInvoker, which supplies the
 * IObjectRelationService instance the call runs on. Any result comes back unchanged, and no state
 * is kept in this class.
 */
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Utils;
using System.Collections.Generic;

namespace Mimerex.API.AM
{
    public static class ObjectRelation
    {
        /// <summary>
        /// relationId defaults to 0 when omitted; it and the nullable personId go to the service
        /// exactly as given.
        /// </summary>
        public static int Create(int beginObjectId, int endObjectId, int relationTypeId, int? personId, int relationId = 0)
        {
            return ActionInvoker<IObjectRelationService>.InvokeAction(service => service.Create(beginObjectId, endObjectId, relationTypeId, personId, relationId));
        }

        public static int Edit(int relationId, int relationTypeId, int personId)
        {
            return ActionInvoker<IObjectRelationService>.InvokeAction(service => service.Edit(relationId, relationTypeId, personId));
        }

        public static void Remove(int relationId, int personId)
        {
            ActionInvoker<IObjectRelationService>.InvokeAction(service => service.Remove(relationId, personId));
        }

        public static void RecalcRequiredRelationFields(int? relationTypeId, int? relationId)
        {
            ActionInvoker<IObjectRelationService>.InvokeAction(service => service.RecalcRequiredRelationFields(relationTypeId, relationId));
        }

        public static bool Copy(int fromId, IEnumerable<int> toIds, int? personId, bool moveFromOrigin = false)
        {
            return ActionInvoker<IObjectRelationService>.InvokeAction(service => service.Copy(fromId, toIds, personId, moveFromOrigin));
        }
    }
}

/*
 * Contract for app code called before an object moves, returning a bool and a string, and again
 * after the move.
 */
using Microsoft.Data.SqlClient;
using System;

namespace Mimerex.Apps.API
{
    public interface IObjectMoveAutoAction : ICustomWS
    {
        Tuple<bool, string> OnObjectMoving(SqlConnection con, int objectId, int newParentObjectId, int personId);

        void OnObjectMoved(SqlConnection con, int objectId, int oldParentObjectId, int personId);
    }
}

using Mimerex.API.Common.Model.Database;

namespace Mimerex.Service.Repository;

/// <summary>
/// tblHistory.intFlags of the object changes after which an object's description vector is
/// computed again (ObjectRepository). A move is the 768 the other history queries read; the ids
/// of the other three are not known here, so they take numbers of their own (0x1001 up) that no
/// known flag uses.
/// </summary>
public enum NodeFlag
{
    ObjectMoved = (int)tblHistory.HistoryFlags.MoveTo,
    InsDocNodeCreated = 0x1001,
    ObjNodeRevUpdated = 0x1002,
    CommentCreated = 0x1003
}

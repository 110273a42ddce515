/*
 * Bit flags for a bulk move's outcome, with Ok as 0; NoRights combined with AlreadyInTarget gives
 * 33.
 */
using System;

namespace Mimerex.API.AM.Model
{
    [Flags]
    public enum ObjectsBulkMoveResult
    {
        Ok = 0,
        NoRights = 1 << 0,
        SomeRightsMissing = 1 << 1,
        ObjectNotMovable = 1 << 2,
        IsTargetObject = 1 << 3,
        TargetObjectIsChildObjectOfTransferred = 1 << 4,
        AlreadyInTarget = 1 << 5,
    }
}

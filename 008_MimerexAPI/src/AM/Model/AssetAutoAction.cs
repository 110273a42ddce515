/*
 * Flag bits for automatic asset actions: None takes 1 and the others take 2, 4, 8 and 16, so
 * ObjectPropertyModified with ObjectMoved is 20.
 */
using Mimerex.API.AM.Service.Interfaces;
using System;

namespace Mimerex.API.AM.Model
{
    public static class AssetAutoAction
    {
        [Flags]
        public enum AutoActionTypes
        {
            None = 1 << 0,
            ObjectPropertyModifying = 1 << 1,
            ObjectPropertyModified = 1 << 2,
            ObjectMoving = 1 << 3,
            ObjectMoved = 1 << 4
        }
    }
}

namespace Mimerex.API.AM.Model
{
    /// <summary>
    /// Rights checked on objects.
    /// </summary>
    public static class ObjectRight
    {
        public enum Right
        {
            /// <summary>
            /// 0 is the system admin right, not "no right".
            /// </summary>
            IsSystemAdmin = 0,
            CanObjectRead = 1,
            CanObjectWrite = 2,
            CanObjectDelete = 3,
            CanObjectMove = 4,
            CanObjectCreate = 5,
        }
    }
}

/*
 * Object rights numbered 0 to 5, with aliases that each resolve to one of them. Comparing any
 * alias against a right therefore compares the underlying number.
 */
namespace Mimerex.API.AM.Model
{
    public static class ObjectRight
    {
        public enum Right
        {
            /// <summary>
            /// IsSystemAdmin is 0, the default of the type, so an unset Right reads as
            /// IsSystemAdmin.
            /// </summary>
            IsSystemAdmin = 0,
            CanObjectRead = 1,
            CanObjectWrite = 2,
            CanObjectDelete = 3,
            CanObjectMove = 4,
            CanObjectCreate = 5,

            // The names the web app (017) and the REST API (019) ask with, each on the right it checks.
            Read = CanObjectRead,
            /// <summary>
            /// READ and Read differ only in case; C# names are case-sensitive, so both exist and
            /// both are 1.
            /// </summary>
            READ = CanObjectRead,
            Write = CanObjectWrite,
            Edit = CanObjectWrite,
            Modify = CanObjectWrite,
            Change = CanObjectWrite,
            WriteAndModify = CanObjectWrite,
            APARIGHT_MODIFY = CanObjectWrite,
            ImportAttachment = CanObjectWrite,
            LOCKS = CanObjectWrite,
            Delete = CanObjectDelete,
            DELETE = CanObjectDelete,
            MOVE = CanObjectMove,
            Create = CanObjectCreate,
            Insert = CanObjectCreate,
            CreateSubObject = CanObjectCreate,
            APARIGHT_CREATENEW = CanObjectCreate,
        }
    }
}

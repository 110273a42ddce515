/*
 * Property rights numbered 0 to 3; ModifyProperty is 0, so it is the default.
 */
namespace Mimerex.API.AM.Model
{
    public static class PropertyRight
    {
        public enum Right
        {
            ModifyProperty = 0,
            ReadProperty = 1,
            Modify = 2,
            none = 3
        }
    }
}


namespace Mimerex.WebApp.Models.Admin.Rights
{
    /// <summary>
    /// The kinds of object a right is given on or to, as TypeEnum's members name them through
    /// ContextEnum (same numbers).
    /// </summary>
    public enum SecurityObjectType
    {
        Section = 1,
        Person = 2,
        Role = 3
    }
}
